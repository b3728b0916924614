using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velopack;

namespace Typer
{
  static class Program
  {
#if DEBUG
    public static bool isDebug = true;
#else
    public static bool isDebug = false;
#endif
    public static Interceptor interceptor = null;
    private static CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      const string mutexName = Info.packId;
      var mutex = new Mutex(true, mutexName, out bool isNew);
      if (!isNew)
      {
        MessageBox.Show("Typer is already running. Open it by double clicking the icon in the notification tray.", "Already running");
        return;
      }

      using (mutex)
      {
        VelopackApp.Build().SetLogger(new FileLogger()).Run();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        Preferences.Load();
        Fonts.Load();

        interceptor = new Interceptor();
        Application.Run(new MainForm());

        cancellationTokenSource.Cancel();
      }
    }

    public static void FileLog(string log)
    {
      if (isDebug) return;
      File.AppendAllText("../log.txt", log + "\n");
    }

    public static async Task UpdateApp()
    {
      if (isDebug) return; // Don't run on development
      try
      {
        var mgr = new UpdateManager("https://raw.githubusercontent.com/sarsamurmu/ocg-releases/main/", null, null);
        var info = await mgr.CheckForUpdatesAsync();
        if (info == null) return;
        await mgr.DownloadUpdatesAsync(info);
      }
      catch (Exception e)
      {
        FileLog($"Update failed with an error: {e}");
        throw;
      }
    }
  }
}
