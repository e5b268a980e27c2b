/*
 * Tests Sync.SyncDll against a SQLite file named EZSHOPFLOOR that each test builds inside a new
 * temporary working folder. The constructor switches into that folder, and Dispose switches back
 * and deletes it, so the connection opened by Sync resolves its relative Data Source to this
 * test's database only. The three cases are a present AUTORUNCARD project, a missing one and a
 * missing database, and each is checked through the fixed DLL and log paths.
 */
using System.Text;
using DownloadDLL;
using Microsoft.Data.Sqlite;
using Xunit;

public class SyncTests : IDisposable
{
    const string DLL_FILE = "C:\\MES_API\\AutoRunCard.dll";
    const string LOG_FILE = "C:\\MES_API\\Log.txt";
    readonly string strStartDir = Directory.GetCurrentDirectory();
    readonly string strDir = Directory.CreateTempSubdirectory().FullName;

    public SyncTests() { Directory.SetCurrentDirectory(strDir); }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(strStartDir);
        Directory.Delete(strDir, true);
    }

    // Makes EZSHOPFLOOR from src/schema.sql and registers each project with one member file.
    static void MakeDatabase(params (int iKey, string sProject, string sFile, byte[] image)[] projects)
    {
        using SqliteConnection con = new SqliteConnection("Data Source=EZSHOPFLOOR;Pooling=false");
        // Opening with the default mode creates the EZSHOPFLOOR file, and the stub's ReadWrite
        // connection later needs that file to exist.
        con.Open();
        SqliteCommand cmd = con.CreateCommand();
        cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
        cmd.ExecuteNonQuery();
        // Each project adds three rows in one batch: the project under its key, one member file
        // with order 1, and that file's image.
        cmd.CommandText = "insert into JJ_Projects values ($key, $project); " +
            "insert into JJ_Project_MembersByKey (PROJECT_KEY, FILE_NAME, ORDER_NO) values ($key, $file, 1); " +
            "insert into JJ_PROGRAMS (FILE_NAME, IMAGE) values ($file, $image)";
        foreach (var p in projects)
        {
            // The same command is reused for every project, so the previous project's bindings are
            // cleared before the next ones are added.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("$key", p.iKey);
            cmd.Parameters.AddWithValue("$project", p.sProject);
            cmd.Parameters.AddWithValue("$file", p.sFile);
            cmd.Parameters.AddWithValue("$image", p.image);
            cmd.ExecuteNonQuery();
        }
    }

    static string ReadLog() { return File.ReadAllText(LOG_FILE, Encoding.GetEncoding("GB2312")); }

    [Fact]
    public void SyncDll_WritesAutoRunCardImageAndLogsSuccess()
    {
        byte[] image = { 0x4D, 0x5A, 0x90, 0x00, 0x03 };
        // OTHER with key 1 is registered first, so the exact-bytes check fails if its two bytes
        // are written in place of the five-byte AUTORUNCARD image.
        MakeDatabase((1, "OTHER", "OTHER.DLL", new byte[] { 1, 2 }), (7, "AUTORUNCARD", "AUTORUNCARD.DLL", image));

        Assert.True(new Sync().SyncDll(out string strMessage));
        Assert.Equal("", strMessage);
        Assert.Equal(image, File.ReadAllBytes(DLL_FILE));
        Assert.Contains("Download: AutoRunCard.dllSuccessful！", ReadLog());
    }

    [Fact]
    public void SyncDll_FailsWhenAutoRunCardIsNotAProject()
    {
        MakeDatabase((1, "OTHER", "OTHER.DLL", new byte[] { 1, 2 }));

        Assert.False(new Sync().SyncDll(out string strMessage));
        Assert.Equal("AUTORUNCARD不存在！", strMessage);
        Assert.False(File.Exists(DLL_FILE));
    }

    [Fact]
    public void SyncDll_FailsAndLogsWithoutDatabase()
    {
        // No database is made here, and the stub opens in ReadWrite mode, which does not create
        // the file, so opening fails and the sync must report and log that failure.
        Assert.False(new Sync().SyncDll(out string strMessage));
        Assert.NotEmpty(strMessage);
        Assert.Contains("Fail！ Result:" + strMessage, ReadLog());
    }
}
