/*
 * Ends every other process running under this executable's name, makes sure the current user's Run
 * key holds this executable's path under the PuppyPush value, then starts Form1 and tells it
 * whether an earlier instance was killed. Errors in the kill and registry steps are caught and
 * ignored, so startup continues past them.
 */
using Microsoft.Win32; // Registry 사용을 위해 추가
using System.Diagnostics; // Process 사용을 위해 추가

namespace Puppy
{
    static class Program
    {
        public static string DisplayVersion = "Ver 1.00.012";

        [STAThread]
        static void Main()
        {
            string exePath = Application.ExecutablePath;
            string exeName = Path.GetFileNameWithoutExtension(exePath);

            // [런처 로직 시작] 이전 버전 강제 종료
            bool wasRunning = false;
            Process current = Process.GetCurrentProcess();
            Process[] others = Process.GetProcessesByName(exeName);

            foreach (var p in others)
            {
                // The current process also matches the name, so it is skipped by Id.
                if (p.Id != current.Id)
                {
                    try
                    {
                        // wasRunning is set only after Kill returns; WaitForExit then gives the
                        // old process up to one second to exit.
                        p.Kill();
                        p.WaitForExit(1000);
                        wasRunning = true;
                    }
                    catch { }
                }
            }

            // 레지스트리 자동 갱신
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (key != null)
                    {
                        string regPath = key.GetValue("PuppyPush")?.ToString();
                        // A missing value reads as null and never matches, so the path is written;
                        // the same path in a different letter case leaves the key untouched.
                        if (!string.Equals(regPath, exePath, StringComparison.OrdinalIgnoreCase))
                        {
                            key.SetValue("PuppyPush", exePath);
                        }
                    }
                }
            }
            catch { }
            // [런처 로직 끝]

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // wasRunning 값을 Form1에 전달
            Application.Run(new Form1(wasRunning));
        }
    }
}
