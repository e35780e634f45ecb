/*
 * Runs the game on the Epic platform through the EOS SDK. Init checks the GPU, initializes and
 * creates the SDK platform interface, and starts a per-frame tick that pumps it. It then builds
 * the user from command-line arguments, sets up save data and entitlements, and logs the user in,
 * refreshing entitlements once login answers. Done releases the interface, stops the tick and
 * shuts the SDK down. The remaining overrides report platform facts: no user management, a Windows
 * error box, and a GPU class chosen by operating system.
 */
using Base.Core;
using Base.Platforms.Generic;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace Base.Platforms.Epic
{
    public class PlatformEpic : Platform
    {
        /// <summary>
        /// Directory name handed to the user-file save data together with the user's id.
        /// </summary>
        private const string PlatformDataDir = "EGS";

        private const string ProductId = "<PRODUCT_ID>";
        private const string ClientId = "<CLIENT_ID>";
        private const string ClientSecret = "<CLIENT_SECRET>";
        private const string SandboxId = "<SANDBOX_ID>";
        private const string DeploymentId = "<DEPLOYMENT_ID>";

        /// <summary>
        /// Created in Init and used by the tick, login and entitlements; null after Done.
        /// </summary>
        private global::Epic.OnlineServices.Platform.PlatformInterface _epicInterface;
        private PlatformDataUserFile _platformData;
        private PlatformEntitlementEpic _platformEntitlement;
        private UserDataEpic _user;

        private Core.IUpdateable _epicInterfaceTickUpdateable;

        public override string Name => "Epic Games Store";

        public override void Init()
        {
            base.Init();

            // GPUs without BC7 texture support get an error box before any SDK work.
            if (!SystemInfo.SupportsTextureFormat(TextureFormat.BC7))
            {
                SystemErrorBox("GPU not supported", "This GPU isn't supported");
                Abort();
            }

            global::Epic.OnlineServices.Result epicInit = global::Epic.OnlineServices.Platform.PlatformInterface.Initialize(
                    new global::Epic.OnlineServices.Platform.InitializeOptions
                    {
                        ProductName = Build.RuntimeBuildInfo.ProductName,
                        ProductVersion = Build.RuntimeBuildInfo.Version
                    });

            // Initialize must succeed before Create is attempted; any result other than Success
            // stops startup with an exception naming the result.
            if (epicInit != global::Epic.OnlineServices.Result.Success)
            {
                throw new ApplicationException($"Cannot initialize EOS SDK: {epicInit}");
            }

            global::Epic.OnlineServices.Platform.Options options = new global::Epic.OnlineServices.Platform.Options
            {
                ClientCredentials = new global::Epic.OnlineServices.Platform.ClientCredentials
                {
                    ClientId = ClientId,
                    ClientSecret = ClientSecret
                },
                ProductId = ProductId,
                SandboxId = SandboxId,
                DeploymentId = DeploymentId
            };

            _epicInterface = global::Epic.OnlineServices.Platform.PlatformInterface.Create(options);

            if (_epicInterface == null)
            {
                throw new ApplicationException($"Cannot initialize EOS SDK: Can't create PlatformInterface");
            }

            // The SDK only makes progress when ticked, so EpicInterfaceTick runs every frame from
            // here until Done stops it.
            _epicInterfaceTickUpdateable = Timing.Start(EpicInterfaceTick, NextUpdate.NextFrame);

            _user = GetEpicUser();

            _platformData = new PlatformDataUserFile();
            // Save data is keyed by EpicId, which is null when the command line lacked the user
            // arguments.
            _platformData.Init(PlatformDataDir, _user.EpicId);

            _platformEntitlement = new PlatformEntitlementEpic();
            _platformEntitlement.Init(_epicInterface);

            // Entitlements are refreshed in the login callback with whatever AccountId login
            // produced, which is null when login failed or no token was given.
            _user.Login(_epicInterface, (id) =>
            {
                _platformEntitlement.UpdateEntitlements(_user.AccountId);
            });

            Debug.Log(_user == null ?
                Name + " platform initialized with local user" :
                Name + " platform initialized with user " + _user.EpicId + " - " + _user.Username);
        }

        public override void Done()
        {
            base.Done();

            // The tick stops together with the release, since EpicInterfaceTick dereferences the
            // interface that is nulled here.
            if (_epicInterface != null)
            {
                _epicInterface.Release();
                _epicInterface = null;

                _epicInterfaceTickUpdateable.Stop();
                _epicInterfaceTickUpdateable = null;
            }

            // Shutdown runs even when no interface was created.
            global::Epic.OnlineServices.Platform.PlatformInterface.Shutdown();
        }

        /// <summary>
        /// Pumps pending SDK work and callbacks, then asks to run again next frame.
        /// </summary>
        private NextUpdate EpicInterfaceTick(Timing timing)
        {
            _epicInterface.Tick();

            return NextUpdate.NextFrame;
        }

        private UserDataEpic GetEpicUser()
        {
            Dictionary<string, string> commands = ReadCommandsLineArgs();

            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> command in commands)
            {
                // Every parsed argument is logged, with the AUTH_PASSWORD value masked.
                sb.AppendLine(command.Key + " - " + (command.Key == "AUTH_PASSWORD" ? "***" : command.Value));
            }
            Debug.Log(string.Format("{0} commands parsed:\n{1}", Name, sb));

            commands.TryGetValue("epicuserid", out string epicUserId);
            commands.TryGetValue("epicusername", out string epicUserName);
            commands.TryGetValue("AUTH_PASSWORD", out string token);

            // User id, user name and token must all be present; otherwise a local user with no id
            // or token is returned, and its login is skipped.
            if (string.IsNullOrEmpty(epicUserId) || string.IsNullOrEmpty(epicUserName) || String.IsNullOrEmpty(token))
            {
                return new UserDataEpic();
            }

            return new UserDataEpic(epicUserId, epicUserName, token);
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", SetLastError = true)]
        static extern int MessageBox(IntPtr hwnd, String lpText, String lpCaption, uint uType);

        public override void SystemErrorBox(String title, String body)
        {
            // The body is passed as the message text and the title as the caption, with the active
            // window as owner.
            MessageBox(GetActiveWindow(), body, title, 0x10);
        }

        public override PlatformData GetPlatformData()
        {
            return _platformData;
        }

        public override PlatformEntitlement GetPlatformEntitlement()
        {
            return _platformEntitlement;
        }

        public override bool RequireUserManagement()
        {
            return false;
        }

        public override GpuLevel ClassifyGpu()
        {
            // The macOS editor and player use the Mac helper; every other platform uses the
            // Windows helper.
            if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
            {
                return Platform.ClassifyGpuMacHelper();
            }

            return Platform.ClassifyGpuWindowsHelper();
        }

        /// <summary>
        /// Read the list of arguments that were passed to the app and store them in a key-value map.
        /// For simple boolean commands such as `-RBay`, the value will be an empty string.
        /// </summary>
        private Dictionary<string, string> ReadCommandsLineArgs()
        {
            Dictionary<string, string> commands = new Dictionary<string, string>();

            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; ++i)
            {
                string arg = args[i];

                // Example: -epicuserid=abc gives key epicuserid and value abc, and
                // -AUTH_PASSWORD="xyz" gives value xyz with the quotes trimmed. The key has every
                // dash removed, while the value is cut from the raw argument. Arguments without a
                // leading dash, including the executable path that GetCommandLineArgs returns
                // first, become keys with an empty value.
                if (arg[0] == '-')
                {
                    string commandKey = ExtractCommandKey(arg.Replace("-", string.Empty));
                    string commandValue = ExtractCommandValue(arg);

                    commands.Add(commandKey, commandValue);
                }
                else
                {
                    commands.Add(arg, string.Empty);
                }
            }

            return commands;
        }

        private string ExtractCommandKey(string command)
        {
            int delimeterIndex = command.IndexOf('=');
            if (delimeterIndex == -1)
                return command;
            return command.Substring(0, delimeterIndex);
        }

        private string ExtractCommandValue(string command)
        {
            int delimeterIndex = command.IndexOf('=');
            string str = delimeterIndex == -1 ? string.Empty : command.Substring(delimeterIndex + 1);
            return str.Trim('"');
        }
    }
}
