using System;
using System.Text;
using System.IO;
using GarsaLix;
namespace valneza
{
	/// <summary>
	/// Summary description for AXLFile.
	/// </summary>
	public class AXLFile
	{
		StringBuilder sAXL;
		AXLLayer axlLayer;
		public AXLFile()
		{
		}
		public void addLayer(AXLLayer layer)
		{
			axlLayer = layer;
		}
		/// <summary>
		/// Replaces each double quote with the XML entity &amp;quot;. Other characters pass through
		/// unchanged.
		/// </summary>
		private string escapeQuotes(string s)
		{
			StringBuilder sb = new StringBuilder();
			for(int i=0; i<s.Length; i++)
			{
				if(s[i]=='"')
				{
					sb.Append("&quot;");
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// Inserts the layer just before the &lt;/MAP&gt; line. Its ID is one more than the number
		/// of lines containing "&lt;LAYER", so with three such lines it gets 4. The whole file is
		/// buffered before it is rewritten in place.
		/// </summary>
		public bool saveAXLFile(string file, string featureprojection, string imageprojection)
		{
			int n=0;
			try
			{
				sAXL = new StringBuilder();
				FileStream fs = new FileStream(file,FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				StreamReader sr = new StreamReader(fs);
				try
				{
					// At end of file ReadLine returns null, which ends the loop.
					while(true)
					{
						string line = sr.ReadLine();
						if(line == null)
							break;
						if(line.IndexOf("<LAYER") >= 0)
						{
							n++;
						}
						if(line.IndexOf("</MAP>") >= 0)
						{
							n++;
							axlLayer.ID = n;
							sAXL.Append(axlLayer.getXML(escapeQuotes(featureprojection), escapeQuotes(imageprojection)));
						}
						sAXL.Append(line);
						sAXL.Append("\n");
					}
				}
				finally
				{
					// Both streams must be closed before doSave reopens the same file with
					// FileMode.Create, which truncates it. An error reading the file or building
					// the layer goes on to the catch below, which leaves the file as it was.
					sr.Close();
					fs.Close();
				}
				return doSave(file);
			}
            catch (System.Exception err)
            {
                GARLERALogger.LogError("AXLFile.saveAXLFile", err, file);
				return false;
			}
		}
        private bool doSave(string file)
        {
            try
            {
                FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                for (int i = 0; i < sAXL.Length; i++)
                {
                    // Line breaks are written with WriteLine, so they become Environment.NewLine.
                    if (sAXL[i] == '\n')
                        sw.WriteLine("");
                    else
                        sw.Write(sAXL[i]);
                }
                sw.Close();
                fs.Close();
                return true;
            }
            catch (Exception err)
            {
                GARLERALogger.LogError("AXLFile.doSave", err, file);
                return false;
            }
        }
    }
}
