/*
 * Holds a shared library version string and the edit-mode enumeration.
 */
namespace GarsaLix {
    public class GARLERADefs {
        public static string GARLERALibVersion = "2009-06-30";

        public enum eEditModes { emNone, emCreate, emUpdate, emDelete, emView }

        public GARLERADefs() {   }
    }
}
