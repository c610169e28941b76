using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>A pseudo-terminal pair made by socat, with links A and B in a temp folder; Dispose kills socat.</summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("pcpos").FullName;
        private readonly Process _socat;

        public string A => Path.Combine(_dir, "A");
        public string B => Path.Combine(_dir, "B");

        public PtyPair()
        {
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}") { UseShellExecute = false })!;
            for (var i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++) Thread.Sleep(50);
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }
}
