/*
 * Checks an FTP server for firmware matching the current target and, once the user confirms,
 * downloads it and passes it to a DownLoad32 window for programming. StartUpdateServer takes
 * server and credentials from PxRequestFTPData and lists the server directory. It looks for a file
 * name containing the target's firmware reference and a version in parentheses, then asks the
 * user. On Yes, the file is saved in the startup folder, programmed and deleted. Failures are
 * shown in message boxes instead of being thrown.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Windows.Forms;
using DebugNet;



namespace NgProg
{
    public class UpdateFw
    {
        /// <summary>
        /// StartUpdateServer replaces this before any request; each request URI is this value plus
        /// "/" and a file name.
        /// </summary>
        internal String FtpServerIP = @"203.0.113.10";
        private string TipoH;
        private String FtpUserID;
        private String FtpPassword;
        private String RemoteVers;

        /// <summary>
        /// The board type string is kept for DownLoad32.
        /// </summary>
        public UpdateFw(String TipoSCheda)
        {
            TipoH = TipoSCheda;
        }

        /// <summary>
        /// Returns false only when the listing fails or has no matching file. It returns true even
        /// when the user declines or the download fails.
        /// </summary>
        public bool StartUpdateServer()
        {
            var req = new PxRequestFTPData();
            req.RequestConnectionData();
            FtpServerIP = req.FtpServerIP;
            FtpUserID = req.FtpUserID;
            FtpPassword = req.FtpPassword;
            String NomeFile;
            RemoteVers = GetRemoteVers(out NomeFile);
            if (RemoteVers == null)
            {
                MessageBox.Show("Remote server not ready..", "Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            CkVers(RemoteVers, NomeFile);
            return true;
        }

        private void Download(string filePath, string fileName)
        {
            String path = filePath + "\\" + fileName;
            FileStream outputStream = null;
            FtpWebResponse response = null;
            try
            {
                //The local file must stay inside the destination folder.
                String baseDir = Path.GetFullPath(filePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Refuses names that resolve outside filePath: with filePath "C:\App", "..\x.bin"
                // resolves to "C:\x.bin" and is rejected. The trailing separator on baseDir stops
                // "C:\App2\x.bin" from passing as a prefix match.
                if (!Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("File name not valid\n" + fileName, "FILE Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                //Create a Fileinfo object with a file name, create a stream.
                outputStream = new FileStream(path, FileMode.Create);
                //Create an ftp request, this fileinformation portion.
                FtpWebRequest req = (FtpWebRequest)WebRequest.Create(new Uri(FtpServerIP+"/" + fileName));
                //Set Request Action
                req.Method = WebRequestMethods.Ftp.DownloadFile;
                
                // Binary mode keeps the firmware bytes unchanged.
                req.UseBinary = true;
                req.Credentials = new NetworkCredential(FtpUserID, FtpPassword);
                //Create a stream through the response.
                response = (FtpWebResponse)req.GetResponse();
                Stream ftpStream = response.GetResponseStream();

                //Write the file, close the stream object.
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                // Copies the response in 2048-byte chunks until Read returns 0.
                readCount = ftpStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }
                // Streams are closed before AggFirmware, so the file is complete on disk.
                ftpStream.Close();
                outputStream.Close();
                response.Close();
                AggFirmware(path);
                // The file is deleted as soon as AggFirmware returns, so DownLoad32.UpLoad must be
                // finished with it by then.
                File.Delete(path);
            }
            catch (Exception ex)
            {
                // A partial file is removed only if its stream was created.
                if (outputStream != null)
                {
                    outputStream.Close();
                    File.Delete(path);
                }
                if (response != null)
                    response.Close();
                MessageBox.Show(ex.Message);
            }
        }
        
        public void AggFirmware(string Path)
        {
            var ab=new DownLoad32(RemoteVers,TipoH );
            ab.Show();
            ab.UpLoad(Path);
        }

        /// <summary>
        /// Only a Yes answer downloads, into the application's startup folder.
        /// </summary>
        private void CkVers(String RemoteVers, String NomeFile)
        {
            if (MessageBox.Show("Remote Ver. : " + RemoteVers + "\nFile name : " + NomeFile + "\n\nUpdate the firmware ???", "WARNING!!!", MessageBoxButtons.YesNo) == DialogResult.No)
                return;
            Download(Application.StartupPath, NomeFile);
        }

        /// <summary>
        /// Lists the server directory and returns the version inside the first parentheses of the
        /// first name that contains FWNameRef and both brackets. For example, with reference "ABC",
        /// "ABC_fw(1.2.3).bin" gives "1.2.3", and NomeFile becomes the whole name. Returns null
        /// when the listing fails or nothing matches.
        /// </summary>
        private String GetRemoteVers(out string NomeFile)
        {
            String RemoteVers;

            String[] Token;
            if (TipoH.IndexOf("_$32") >= 0)
                Token = TipoH.Split('_');
            else
                Token=TipoH.Split('/');
            
            RemoteVers = Token[0];

            NomeFile = "";
            // The search key is the target's FWNameRef, not the token split from TipoH above.
            RemoteVers = Settings.Instance.Target.FWNameRef;


            int i,j;
            string[] FileNames;
            var sb = new StringBuilder();
            FtpWebResponse response = null;
            try
            {
                //Create an ftp request, this fileinformation portion.
                FtpWebRequest req = (FtpWebRequest)WebRequest.Create(new Uri(FtpServerIP+"/")); 
                req.UseBinary = true;
                req.Credentials = new NetworkCredential(FtpUserID, FtpPassword);
                req.Method = WebRequestMethods.Ftp.ListDirectory;

                //Read the response text, close HTTPWebResponse.
                response = (FtpWebResponse) req.GetResponse();
                var responseStream = response.GetResponseStream();
                var reader = new StreamReader(responseStream);
                String line = reader.ReadLine();
                while (line != null)
                {
                    sb.Append(line);
                    sb.Append("\n");
                    line = reader.ReadLine();
                }
                // Drops the last newline so Split yields no empty trailing entry.
                sb.Remove(sb.ToString().LastIndexOf('\n'), 1);
                reader.Close();
                response.Close();
                FileNames = sb.ToString().Split('\n');
            }
            catch (Exception ex)
            {
                if (response != null)
                    response.Close();
                MessageBox.Show(ex.Message);
                return null;
            }
         
            if (FileNames == null)
                return null;
            i = -1;
            for (j = 0; j < FileNames.Length; j++)
            {
                // Names are checked in listing order, and the first match wins.
                if (FileNames[j].Contains(RemoteVers))
                {
                    if (FileNames[j].Contains("(") && FileNames[j].Contains(")"))
                    {
                        i = j;
                        break;
                    }
                }
            }
            if (i == -1)
                return null;
            string[] SubT = FileNames[i].Split('(');
            // SubT[1] is the text after the first "(", so the closing bracket is searched only
            // there.
            int First = SubT[1].IndexOf(")");
            if (First == -1)
                return null;
            String FindRemoteVers = SubT[1].Remove(First);
            NomeFile = FileNames[i];
            return FindRemoteVers;

        }
    }
}
