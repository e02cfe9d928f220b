/*
 * Checks an FTP server for a firmware image matching a board type and, if the user agrees,
 * downloads it to the application folder, hands it to a DownLoad32 form for upload, then deletes
 * the local copy. StartUpdateServer drives the path: it sets the credentials, TestIpServer settles
 * on a reachable address, GetRemoteVers finds the matching listing entry and its version, and
 * CkVers asks before Download runs. The credentials, server address and remote version are fields
 * shared by these steps, so StartUpdateServer must run first for the requests to carry
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text;

namespace DebugNet
{
    public class UpdateFw
    {
        /// <summary>
        /// Board type given at construction; GetRemoteVers derives the file-name search key from
        /// it, and AggFirmware passes it to the upload form.
        /// </summary>
        private string TipoH;
        private string FtpUserID;
        private string FtpPassword;
        /// <summary>
        /// Version text parsed from the server listing; AggFirmware hands it to the DownLoad32
        /// form.
        /// </summary>
        private string RemoteVers;
        /// <summary>
        /// Primary server address; TestIpServer may overwrite it with a fallback, and every later
        /// request uses whatever value it then holds.
        /// </summary>
        internal string FtpServerIP = "203.0.113.10";

        public UpdateFw(string TipoSCheda)
        {
            TipoH = TipoSCheda;
        }


        public void StartUpdateServer()
        {
            // Set before any request is built, because every FTP request in the class reads these
            // fields.
            FtpUserID = "FTP_USER_PLACEHOLDER";
            FtpPassword = "FTP_PASSWORD_PLACEHOLDER";


            // TEST SE C'E' IL COLLEGAMENTO VELOCE
            if (!TestIpServer())
                return;

            // TEST SE C'E' IL FILE CON LA VERSIONE
            string NomeFile;
            RemoteVers = GetRemoteVers(out NomeFile);
            if (RemoteVers == null)
            {
                MessageBox.Show("Remote server not ready..", "Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // NomeFile is the whole matching listing entry, so the same name serves as the remote
            // path and the local file name.
            CkVers(RemoteVers, NomeFile);

        }

        private void Download(string filePath, string fileName)
        {
            string path = filePath + @"\" + fileName;

            try
            {
                // FileMode.Create overwrites any file of the same name already in the target
                // folder.
                FileStream outputStream = new FileStream(path, FileMode.Create);
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServerIP + "/" + fileName));

                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(FtpUserID, FtpPassword);
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();

                Stream ftpStream = response.GetResponseStream();
                long cl = response.ContentLength;

                int bufferSize = 2048;
                int readCount;

                byte[] buffer = new byte[bufferSize];
                // Copies in 2048-byte chunks until Read returns 0, which marks the end of the FTP
                // stream.
                readCount = ftpStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }

                // Streams are closed before AggFirmware so the file is fully written when it is
                // uploaded; the file is deleted only after AggFirmware returns, and any exception
                // is shown in a message box rather than thrown.
                ftpStream.Close();
                outputStream.Close();
                response.Close();
                AggFirmware(path);
                File.Delete(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Master function aggiornamento firmware
        public void AggFirmware(string Path)
        {
            // Needs RemoteVers already set by GetRemoteVers; on the normal path StartUpdateServer
            // ensures that.
            DownLoad32 AggFw = new DownLoad32(this.RemoteVers, this.TipoH);
            AggFw.Show();
            AggFw.UpLoad(Path);
        }

        private void CkVers(string RemoteVers, string NomeFile)
        {
            DialogResult rsp;

            // Only an explicit No cancels; otherwise the file is downloaded into the application's
            // startup folder.
            rsp = MessageBox.Show("Update the firmware ???", "WARNING!!!",MessageBoxButtons.YesNo);
            if(rsp == DialogResult.No)
                return;

            // Download file
            Download(Application.StartupPath, NomeFile);

        }

        private bool TestIpServer()
        {
            try
            {
                // The first probe lists the primary address; any failure switches FtpServerIP to
                // the fallback for the rest of this instance's life. The second probe lists the
                // root of whichever address is now set, and only its failure makes the method
                // return false.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServerIP + "/Install.vrs"));
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(FtpUserID, FtpPassword);

                request.Method = WebRequestMethods.Ftp.ListDirectory;
                WebResponse response = request.GetResponse();
                response.Close();
            }
            catch
            {
                FtpServerIP = "10.0.0.253";
            }

            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServerIP + "/"));
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(FtpUserID, FtpPassword);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                WebResponse response = request.GetResponse();
                response.Close();
            }
            catch
            {
                MessageBox.Show("VELRAZO SERVER NOT READY...", "ERROR..", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private string GetRemoteVers(out string NomeFile)
        {
            string TipoScheda;

            string[] arrH;

            // Test per le GTx ( X_$32)
            if (TipoH.IndexOf("_$32") >= 0) 
                arrH = TipoH.Split(new char[] { '_' });
            else
                arrH = TipoH.Split(new char[] { '/' });
            // Examples: "AB_$32" splits on '_' giving key "AB"; "CD/2" splits on '/' giving "CD";
            // a type with neither separator is used whole.
            TipoScheda = arrH[0];

            NomeFile = "";
            // read directory content
            string[] flist;

            StringBuilder result = new StringBuilder();
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServerIP + "/"));
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(FtpUserID, FtpPassword);
                request.Method = WebRequestMethods.Ftp.ListDirectory;

                WebResponse response = request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());

                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // to remove the trailing '\n'
                result.Remove(result.ToString().LastIndexOf('\n'), 1);
                reader.Close();
                response.Close();

                // The trailing newline was removed first so Split gives no empty last entry; an
                // empty listing makes LastIndexOf return -1, Remove throws, and the catch returns
                // null.
                flist = result.ToString().Split(new char[] { '\n' });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                flist = null;
                return null;
            }
            if (flist == null)
                return null;

            int indice = -1;
            for (int i = 0; i < flist.Length; i++)
            {
                // The first entry containing the key anywhere wins, so a key that is part of
                // another entry's name matches that entry if it is listed earlier.
                if (flist[i].Contains(TipoScheda))
                {
                    indice = i;
                    break;
                }
            }

            if (indice == -1)
                return null;

            // estraggo la versione remota
            string[] st_appo = flist[indice].Split(new char[] { '(' });
            // The version is the text between the first '(' and the next ')', e.g. "AB(1.05).bin"
            // gives "1.05"; without either bracket the method returns null, which
            // StartUpdateServer reports as server not ready.
            if (st_appo.Length < 2)
                return null;
            
            int nRemoteV = st_appo[1].IndexOf(")");
            if (nRemoteV == -1)
                return null;

            string ValVers = st_appo[1].Remove(nRemoteV);

            //estraggo il nome del file
            NomeFile = flist[indice];

            return ValVers;
        }

        private void GetIpAddr()
        {
            // Reads the first two lines of IpAddr.txt, each split on spaces; if the second token
            // of line one is "#1", line one's first token becomes the server address, otherwise
            // line two's first token does.
            string filePath = Application.StartupPath + @"\" + "IpAddr.txt";
            TextReader tr = File.OpenText(filePath);
            string[] strArr = tr.ReadLine().Split(new char[] {' '});
            string[] strArr1 = tr.ReadLine().Split(new char[] { ' ' });
            tr.Close();
            if (strArr[1] == "#1")
                FtpServerIP = strArr[0];
            else
                FtpServerIP = strArr1[0];
        }
    }
}
