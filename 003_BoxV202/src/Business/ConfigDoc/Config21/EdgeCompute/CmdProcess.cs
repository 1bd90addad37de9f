/*
 * Runs a command-line tool with no window, reads its output and error streams asynchronously and
 * blocks until it exits. The constructor prepares the process and wires the handlers, Start
 * launches it and waits, and GetResult then returns the collected error-stream lines. Each of
 * those lines ends in CRLF, and two known shell notices are filtered out. The process's exit is
 * forwarded to subscribers of Exited.
 */
using System;
using System.Diagnostics;
using System.IO;
using BasePublicLib;
using System.Text;

namespace BoxV2_02.Business.ConfigDoc.Config21.EdgeCompute
{
    class CmdProcess
    {
        string mTarget;
        Process mProc;

        public event EventHandler Exited;
        StringBuilder OutputSB = new StringBuilder();
        StringBuilder ErrputSB = new StringBuilder();

        public CmdProcess(string tool, string param, string sourceFile)
        {
            // Throws before any process is prepared when the tool path does not exist.
            if (!File.Exists(tool)) throw new Exception(string.Format("{0} not exist!", tool));

            // The working directory is the directory part of sourceFile; a folder path ending in a
            // separator, as CrossCompile passes, yields that folder itself.
            string srcDir = Path.GetDirectoryName(sourceFile);
            ProcessStartInfo psi = new ProcessStartInfo(tool);

            psi.WorkingDirectory = srcDir;
            psi.Arguments = param;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true; //开启标准错误输出重定向
            // Redirecting the output streams is only allowed with the shell turned off.
            psi.UseShellExecute = false;    //指示不使用操作系统外壳程序启动进程
            //此属性指示是否使用操作系统外壳程序启动进程，将该属性设置为 false 表示直接从可执行文件 
            //创建进程。将属性设置为 true 指示系统命令行处理器使用切换/k启动进程，在进程中将命令处理为指定的命令。
            if (Path.GetFileNameWithoutExtension(tool) == "bash")
            {
                // Only bash gets UTF-8 decoding of its streams; other tools use the default
                // encoding.
                psi.StandardOutputEncoding = Encoding.UTF8;
                psi.StandardErrorEncoding = Encoding.UTF8;
            }
            mProc = new Process();
            mProc.StartInfo = psi;
            mProc.EnableRaisingEvents = true;   //此属性默认设置为 false。但是，如果希望处理 Exited 事件，则将 EnableRaisingEvents 设置为 true
            mProc.ErrorDataReceived += new DataReceivedEventHandler(ErrOutputHandler);
            mProc.Exited += new EventHandler(mProc_Exited);
        }

        public void Start()
        {
            mProc.Start();
            mProc.BeginOutputReadLine();
            mProc.BeginErrorReadLine();
            // Blocks the caller until the tool ends, so GetResult is complete once Start returns.
            mProc.WaitForExit();
        }
        public string GetResult()
        {
            return ErrputSB.ToString();
        }
        private void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            try
            {
                if (!string.IsNullOrEmpty(outLine.Data))
                {
                    OutputSB.Append(outLine.Data + "\r\n");
                }
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void ErrOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            try
            {
                if (!string.IsNullOrEmpty(outLine.Data))
                {
                    // These two notices come from running an interactive bash without a terminal;
                    // dropping them lets a clean compile return an empty result, which
                    // CrossCompile treats as success.
                    if (outLine.Data.Contains("Inappropriate ioctl for device")) return;
                    if (outLine.Data.Contains("no job control in this shell")) return;
                    ErrputSB.Append(outLine.Data+"\r\n");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        private void mProc_Exited(object sender, EventArgs e)
        {
            if (Exited != null) Exited(this, e);
        }
    }
}
