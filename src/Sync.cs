/*
 * Copies a DLL stored in an Oracle database to a local folder and records the outcome in a log
 * file there. SyncDll opens the shared connection and makes sure the folder exists. It then calls
 * ProjectExists to find the project key, and DownLoad to read that project's file bytes and write
 * them to disk. ProjectExists and DownLoad both reuse the one connection and command fields, so
 * they need OpenConnection first and reset CommandText and Parameters on every call. Any exception
 * is turned into a false result with a message, and the connection is closed at the end.
 */
using System;
using System.Text;
using System.Data.OracleClient;
using System.Data;
using System.IO;
namespace DownloadDLL
{
    public class Sync
    {
        /// <summary>
        /// One connection for the whole object; SyncDll opens it on each call and closes it in its
        /// finally block.
        /// </summary>
        OracleConnection conMain = new OracleConnection("Data Source=EZSHOPFLOOR;User=smp;Password=<password>");
        OracleCommand cmdMain = new OracleCommand();
        /// <summary>
        /// Stays null in the shown code, so cmdMain runs with no explicit transaction.
        /// </summary>
        OracleTransaction tranMain = null;
        const string PROJECT_NAME = "AUTORUNCARD";
        const string FILE_NAME = "AUTORUNCARD.DLL";
        const string SAVE_FILENAME = "AutoRunCard.dll";
        /// <summary>
        /// Both the downloaded DLL and the log file are written to this folder, which SyncDll
        /// creates if it is missing.
        /// </summary>
        string strOldPath = "C:\\MES_API";
        string strLogName = "Log.txt";

        static Sync()
        {
            // Registers the code-page encodings so that Encoding.GetEncoding("GB2312") in the log
            // writes can resolve on runtimes that ship only a few built-in encodings.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        void OpenConnection()
        {
            conMain.Open();
            cmdMain.Connection = conMain;
        }

        void CloseConnection()
        {
            if (conMain.State == ConnectionState.Open)
            {
                conMain.Close();
            }
        }

        /// <summary>
        /// Returns true when at least one row matches the name; if several rows match, the key read
        /// from the last row is the one returned.
        /// </summary>
        bool ProjectExists(OracleCommand cmdora, string sProject_Name, out int iProject_Key)
        {
            iProject_Key = 0;
            try
            {
                cmdora.CommandText = "select PROJECT_KEY, PROJECT_NAME from JJ_Projects " +
                                    "where PROJECT_NAME = :pProject_Name ";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("pProject_Name", sProject_Name));
                using (OracleDataReader dr = cmdora.ExecuteReader())
                {
                    // With no match the result is false and the key stays 0.
                    if (!dr.HasRows) { return false; }
                    while (dr.Read())
                    {
                        iProject_Key = dr.GetInt32(dr.GetOrdinal("PROJECT_KEY"));
                    }
                    return true;
                } 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the IMAGE column, which is column index 11 in the select list, to
        /// strOldPath\AutoRunCard.dll.
        /// </summary>
        void DownLoad(OracleCommand cmdora, int iProject_Key)
        {
            byte[] byteBLOB = null;
            FileStream fileStream = null;
            try
            {
                cmdora.CommandText =                    
                    "select A.PROJECT_KEY, A.FILE_NAME, A.ORDER_NO, A.DESTINATION,  " +
                                        "A.UPDATE_TIME, A.DESCRIPTION, A.EXECUTABLE, A.PARAMETER, " +
                    "   A.CREATE_TIME, B.FILE_SIZE, B.VERSION_DATE, IMAGE" +
                    "          from JJ_Project_MembersByKey A, JJ_PROGRAMS B" +
                    "                where A.FILE_NAME = B.FILE_NAME" +
                    "                                and PROJECT_KEY = :pPROJECT_KEY" +
                    "                              and A.FILE_NAME = :pFileName " +
                    "                               order by ORDER_NO " +
                    "                                            ";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("pPROJECT_KEY", iProject_Key));
                cmdora.Parameters.Add(new OracleParameter("pFileName", FILE_NAME));
                
                using (OracleDataReader dr = cmdora.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Calling GetBytes with a null buffer returns the field's length, so a
                        // 40960-byte BLOB sizes the array to 40960; the second call then copies
                        // the bytes in.
                        byteBLOB = new byte[dr.GetBytes(11, 0, null, 0, int.MaxValue)];
                        dr.GetBytes(11, 0, byteBLOB, 0, byteBLOB.Length);
                        // FileMode.Create overwrites any existing file, so if several rows match,
                        // the last row's bytes are what remain.
                        fileStream = new FileStream(strOldPath+"\\"+SAVE_FILENAME, FileMode.Create, FileAccess.Write);
                        fileStream.Write(byteBLOB, 0, byteBLOB.Length);
                        fileStream.Close();
                    }
                }
                // A null array means no row matched, which is reported as an exception that
                // SyncDll catches.
                if (byteBLOB == null) { throw new Exception(FILE_NAME + "不存在！"); }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Covers the case where an exception skipped the Close inside the loop; closing an
                // already closed FileStream has no effect.
                if (fileStream != null) { fileStream.Close(); }
            }
        }

        /// <summary>
        /// Returns true on success; otherwise returns false and puts the reason in strErrorMessage.
        /// </summary>
        public bool SyncDll(out string strErrorMessage)
        {
            int iProject_Key=0;
            string strResult = "True";
            strErrorMessage = "";
            string strComment = "";
            try
            {
                OpenConnection();
                cmdMain.Transaction = tranMain;

                //检查是否有此目录(文件夹)
                if (!Directory.Exists(strOldPath))
                {
                    Directory.CreateDirectory(strOldPath);
                }

                // A missing project is not an exception, so in this case nothing is written to the
                // log.
                if (!ProjectExists(cmdMain, PROJECT_NAME, out iProject_Key))
                {
                    strComment = "AUTORUNCARD不存在！";
                    strResult = "False";
                }
                else
                {
                    DownLoad(cmdMain, iProject_Key);
                    // FileMode.Append creates the log if needed, and each run adds a timestamped
                    // line in GB2312.
                    FileStream file = new FileStream(strOldPath + "\\" + strLogName, FileMode.Append);
                    StreamWriter objStreamWriter = new StreamWriter(file, Encoding.GetEncoding("GB2312"));
                    objStreamWriter.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Download: " + SAVE_FILENAME + "Successful！");
                    objStreamWriter.Close();
                    file.Close();

                }

            }
            catch (Exception ex)
            {
                strComment = ex.Message;
                strResult = "False";

                // Nested so that a failure while writing the log cannot replace the original
                // error, which is already stored in strComment.
                try
                {
                    FileStream file = new FileStream(strOldPath + "\\" + strLogName, FileMode.Append);
                    StreamWriter objStreamWriter = new StreamWriter(file, Encoding.GetEncoding("GB2312"));
                    objStreamWriter.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Download: " + SAVE_FILENAME + "Fail！ Result:" + strComment);
                    objStreamWriter.Close();
                    file.Close();
                }
                catch (Exception)
                {
                }

            }
            finally
            {
                CloseConnection();
            }
            if (strResult == "True")
            {
                return true;
            }
            else
            {
                strErrorMessage = strComment;
                return false;
            }
        }


    }
}
