/*
 * Serves as the common base for saved map objects. Subclasses implement saveToStream and
 * loadFromStream over a FileStream, and they can use writeText and readText to keep text in
 * fixed-width slots. The class also holds a database ID and the shared enumerations for layer,
 * graphic, unit and table kinds, plus handleError for reporting failures.
 */
using System;
using System.Drawing.Drawing2D;
using System.Data.OleDb;
using System.Text;
using System.Windows.Forms;
using QuasaVia;
using GarsaLix;

namespace valneza
{
	abstract public class AbstractGSBase
	{
        protected System.IO.BinaryWriter mgcWriter;
        protected System.IO.BinaryReader mgcReader;
        public enum GSLayerTypes{ltShapefile=0,ltImage=2,ltWMS=3,ltSpatialTable=4, ltOracleSpatialTable=5 ,ltWMSImage=6,ltTracker=7,ltZone=8, ltGoogleMaps=9,ltUserLayer=10}
        public enum GSGraphicTypes{gtSymbol=1,gtLine=3,gtLineBuffer=4,gtBuffer=4,gtPolygon=5,gtRectangle=6,gtCircle=7,gtImage=8,gtText=9,gtZone=10,gtTracker=11}
        public enum GSRelationships{rlContains,rlCoveredBy,rlCovers,rlDisjoint,rlEquals,rlOverlaps,rlTouches}
        public enum GSUnitTypes{utMeters,utKilometers,utFeet,utMiles}
        public enum GSTableTypes{ttDBF,ttODBC,ttMDB}
        public enum GSChartTypes{ctPie,ctBar}
        public enum GSRenderingTypes{rtImage,rtBinary,ltSVG}
        public enum GSSymbolTypes{stCircle,stSquare,stTriangle1,stTriangle2,stCross,stDiagCross,stTrueType=1000}
        public enum GSCoordinateTypes{ctLatLong,ctXY}
        public enum GSThematicMethods{tmNumeric=1,tmText=2}
        public enum GSUserFeatureTypes{UFTPoint=5001,UFTLine=5003,UFTPolygon=5005,UFTEllipse=5011}
        public abstract bool saveToStream(System.IO.FileStream fs);
        public abstract bool loadFromStream(System.IO.FileStream fs);
        private	static	int	mgcID;
		private int dbID=0;
		public AbstractGSBase()
		{
            mgcID++;
        }
        public int DatabaseID
		{
			get{return dbID;}
			set{dbID = value;}
		}
        /// <summary>
        /// Writes exactly length slots so the record keeps a fixed size: characters of s while they
        /// last, then zero bytes. For example, "AB" with length 4 writes 'A', 'B', 0, 0, and a
        /// longer s is cut at length. Characters go through BinaryWriter.Write(char) and so use the
        /// writer's encoding, while each pad is a single byte.
        /// </summary>
        public void writeText(System.IO.BinaryWriter bw,string s,int length)
        {
            for (int i = 0; i < length; i++) 
            {
                if (i < s.Length) 
                {
                    bw.Write(s[i]);
                }
                else 
                {
                    byte b = 0;
                    bw.Write(b);
                }
            }

        }
        /// <summary>
        /// Reads length characters with ReadChar and keeps them all, padding included. The slot
        /// written as "AB" with length 4 comes back as "AB\0\0", so callers that want the bare text
        /// must trim it themselves.
        /// </summary>
        public string readText(System.IO.BinaryReader br,int length)
        {
            StringBuilder strb=new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                strb.Append(br.ReadChar());
            }
            return strb.ToString();
        }
        /// <summary>
        /// Either or both outputs can be on, as set by GSConfig. The log line is
        /// semicolon-separated: time;caller;message;extra, the hour on a 24-hour clock.
        /// </summary>
        public static void handleError(string callproc,Exception e,string extra)
        {
            StringBuilder strb;
            if(GSConfig.showErrorDialogs==true)
            {
                strb=new StringBuilder();
                strb.Append(callproc);
                strb.Append("\n");
                // A null exception leaves the message line empty but keeps the separator, so
                // caller, message and extra each stay on their own line.
                if(e!=null)
                    strb.Append(e.Message);
                strb.Append("\n");
                strb.Append(extra);
                MessageBox.Show(null,strb.ToString(),"Error");
            }
            if(GSConfig.LogErrorsToFile==true)
            {
                // Append mode adds each error at the end of the file, and FileShare.ReadWrite lets
                // other readers and writers keep the file open at the same time. Closing the
                // StreamWriter also closes this FileStream.
                System.IO.FileStream fs=new System.IO.FileStream(GSConfig.errorLogFile,System.IO.FileMode.Append,System.IO.FileAccess.Write,System.IO.FileShare.ReadWrite);
                System.IO.StreamWriter sw=new System.IO.StreamWriter(fs);
                strb=new StringBuilder();
                strb.Append(System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                strb.Append(";");
                strb.Append(callproc);
                strb.Append(";");
                if(e!=null)
                    strb.Append(e.Message);
                strb.Append(";");
                strb.Append(extra);
                sw.WriteLine(strb.ToString());
                sw.Flush();
                sw.Close();
            }
        }

    }
}
