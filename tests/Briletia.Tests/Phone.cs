using System;
using System.IO;
using System.Linq;

namespace Briletia.Tests
{
    /// <summary>
    /// The app on the phone's stand-in against a fresh service, with its own data folder; a
    /// restart keeps the folder, as a phone keeps its app's data.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly TestService service;
        readonly string folder = Path.Combine(Path.GetTempPath(), "briletia-" + Guid.NewGuid().ToString("N"));
        Device.Device device;

        public Phone(Func<string, string> seed = null, Action<Microsoft.AspNetCore.Builder.WebApplication> replies = null)
        {
            service = new TestService(seed, replies);
            Screen = Restart();
        }

        public string Screen { get; private set; }

        public string Restart()
        {
            device?.Dispose();
            device = new Device.Device(folder);
            return Screen = device.Start();
        }

        /// <summary>
        /// The touches in turn; the screen after the last.
        /// </summary>
        public string Do(params string[] touches)
        {
            foreach (var touch in touches)
                Screen = device.Touch(touch);
            return Screen;
        }

        /// <summary>
        /// The app's own code run on the phone, as a caller in the app would run it.
        /// </summary>
        public string Run(Action action)
        {
            return Screen = device.Run(action);
        }

        public string SignIn(string user = "asha", string password = "asha123")
        {
            return Do("type edt_user_name " + user, "type edt_password " + password, "tap btn_sign_in");
        }

        /// <summary>
        /// The line of the screen that starts with the text given.
        /// </summary>
        public string Line(string start)
        {
            return Screen.Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith(start)) ?? "";
        }

        public void Dispose()
        {
            device.Dispose();
            service.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
