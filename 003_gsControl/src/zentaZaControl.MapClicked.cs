/*
 * Forwards browser map clicks to the coordinate list form, adding each clicked X and Y while a
 * feature is being drawn.
 */
using QuasaVia;
using System.Windows.Forms;

namespace gsControl
{
    public partial class zentaZaControl
    {
        #region " Events "
        private void googleProducer_MapClickedEvent(object sender, gsEventArgs e)
        {
            if (formCoordList != null && interactionManager.CommandState == InteractionManager.gsCommandStates.csDrawFeature)
            {
                formCoordList.addCoordinate(e.X, e.Y);
            }
        }
        #endregion


    }
}
