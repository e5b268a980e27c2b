// Runs one DLL sync and prints whether it succeeded and any error message.
string strErrorMessage;
bool bResult = new DownloadDLL.Sync().SyncDll(out strErrorMessage);
System.Console.WriteLine(bResult + " " + strErrorMessage);
