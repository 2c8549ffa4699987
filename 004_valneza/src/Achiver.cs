/*
 * Copies one file byte for byte into a second file, creating or overwriting the target, and
 * reports success as a bool, logging any failure through GARLERALogger with the source path.
 */
using System;
using System.IO;
using GarsaLix;

namespace valneza
{
	public class Achiver
	{
        /// <summary>
        /// Kept as fields so the catch block in archiveFile can test the two streams for null and
        /// close whichever ones were opened.
        /// </summary>
        FileStream readStream;
        FileStream writeStream;
        BinaryWriter binWriter;
        BinaryReader binReader;
		public Achiver()
		{
		}
        public bool archiveFile(string filename, string archive)
        {
            try
            {
                readStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                binReader = new BinaryReader(readStream);
              
                // FileMode.Create truncates an existing archive file or creates a new one, so
                // earlier contents are lost.
                writeStream = new FileStream(archive, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                binWriter = new BinaryWriter(writeStream);

                int n = 0;
                // One byte is read and written per pass until n reaches the source length; a
                // 3-byte file takes three ReadByte and Write pairs.
                while (n < readStream.Length)
                {
                    binWriter.Write(binReader.ReadByte());
                    n++;
                }
                writeStream.Flush();
                writeStream.Close();
                readStream.Close();
                return true;
            }
            catch (Exception err)
            {
                // Streams opened before the error are closed, so neither file stays locked.
                if (readStream != null) readStream.Close();
                if (writeStream != null) writeStream.Close();
                GARLERALogger.LogError("Archiver.archiveFile", err, filename);
                return false;
            }
        }
        public bool extractFile(string archive, string filename)
        {
            try
            {
                return true;
            }
            catch (Exception err)
            {
                GARLERALogger.LogError("Archiver.archiveFile", err, filename);
                return false;
            }
        }

	}
}
