/*
 * Describes one store user for the platform layer: either a user built from a command-line id,
 * name and token, or a local user with none of them. Login exchanges the token through the SDK's
 * auth interface and stores the resulting account id, which decides IsSignedIn.
 */
using System;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices;
using Epic.OnlineServices.Platform;
using UnityEngine;

namespace Base.Platforms.Epic
{
    public class UserDataEpic : UserData
    {
        /// <summary>
        /// Exchange code from the command line; null for the local user, which makes Login skip the
        /// SDK call.
        /// </summary>
        private readonly string _token;

        public bool IsLocalUser => EpicId == null;
        public string EpicId { get; }
        public string Username { get; }
        public EpicAccountId AccountId { get; private set; }

        public UserDataEpic()
        {
        }

        public UserDataEpic(string epicId, string username, string token)
        {
            EpicId = epicId;
            Username = username;
            _token = token;
        }

        public override string GetDisplayName()
        {
            return Username;
        }

        /// <summary>
        /// Only a user known to the store keeps data across sessions; the local user does not.
        /// </summary>
        public override bool IsPersistent()
        {
            return !IsLocalUser;
        }

        /// <summary>
        /// True only after a successful Login; a failed or skipped login leaves AccountId null.
        /// </summary>
        public override bool IsSignedIn()
        {
            return AccountId != null;
        }

        public override int GetJoystickIndex()
        {
            return -1;
        }

        public override void RequestDisplayPicture(Action<Texture2D> texReceived)
        {
        }

        public void Login(
            PlatformInterface epicInterface,
            Action<EpicAccountId> loginAction)
        {
            global::Epic.OnlineServices.Auth.AuthInterface authInterface = epicInterface.GetAuthInterface();

            LoginOptions loginOptions = null;
            if (_token != null)
            {
                Debug.Log("Epic Login with token");
                loginOptions = new LoginOptions
                {
                    Credentials = new global::Epic.OnlineServices.Auth.Credentials
                    {
                        Token = _token,
                        Type = LoginCredentialType.ExchangeCode
                    }
                };
            }

            // Without a token the callback runs at once with null, so the caller always gets an
            // answer.
            if (loginOptions != null)
            {
                authInterface.Login(loginOptions, null, (data) =>
                {
                    if (data.ResultCode != Result.Success)
                    {
                        Debug.LogError(string.Format("EOS AuthInterface.Login operation failed: {0}", data.ResultCode));
                    }

                    // A failed login clears AccountId instead of keeping an earlier value, and the
                    // callback receives the same value.
                    AccountId = data.ResultCode == Result.Success ? data.LocalUserId : null;
                    loginAction.Invoke(AccountId);
                });
            }
            else
            {
                loginAction.Invoke(null);
            }
        }
    }
}
