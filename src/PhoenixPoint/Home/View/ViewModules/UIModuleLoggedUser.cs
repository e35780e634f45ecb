/*
 * Shows the signed-in platform user's name and profile picture, and a login prompt naming the
 * platform when login is required. Init fills the view from the user data and requests the picture
 * through a callback that builds a sprite from the returned texture. The sprite and its texture
 * belong to this module: they are destroyed before a new picture replaces them and when Done runs.
 */
using System;
using Base;
using Base.Core;
using Base.Platforms;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.UI.QuasaTra;

namespace PhoenixPoint.Home.View.ViewModules
{
    public class UIModuleLoggedUser : UIModuleBehavior
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public GameObject LoggedUserDataGroup;
        [LinkableUIAsset]
        public Text UserName;
        [LinkableUIAsset]
        public Image ProfilePicture;
        [LinkableUIAsset]
        public GameObject SwitchProfileContentGroup;
        [LinkableUIAsset]
        public GameObject ShowLicenseAgreementContentGroup;
        [LinkableUIAsset]
        public QuasaTra LoginPromptMessage;
        [LinkableUIAsset]
        public LocalizedTextBind LoginPromptTextKey;

        private Sprite _userPicture;

        public void Init(bool requireUserLogIn, UserData data)
        {
            SetUser(data);
            LoginPromptMessage.gameObject.SetActive(requireUserLogIn);
            // With no user data, both the switch profile group and the user data group are hidden.
            SwitchProfileContentGroup.gameObject.SetActive(data != null);
            LoggedUserDataGroup.gameObject.SetActive(data != null);

            if (requireUserLogIn)
            {
                var platform = GameUtl.GameComponent<PlatformComponent>().Platform;
                // The localized prompt is a format string whose first placeholder receives the
                // platform's name.
                LoginPromptMessage.Text = string.Format(LoginPromptTextKey.Localize(), platform.Name);
                LoginPromptMessage.UpdateContent();
            }
        }

        public void Done()
        {
            DisposeUserPicture();
        }

        /// <summary>
        /// Deletes profile picture resources and sets theirs references to null.
        /// </summary>
        private void DisposeUserPicture()
        {
            // When no picture has been loaded there is nothing to free, and the picture and name
            // keep their current visibility.
            if (_userPicture == null)
            {
                return;
            }

            ProfilePicture.gameObject.SetActive(false);
            UserName.gameObject.SetActive(false);

            // Both the texture and the sprite built from it are destroyed. The override sprite is
            // then cleared so the image does not keep pointing at the destroyed sprite.
            Destroy(_userPicture.texture);
            Destroy(_userPicture);
            ProfilePicture.overrideSprite = null;
            _userPicture = null;
        }

        private void SetUser(UserData data)
        {
            if (data == null)
            {
                ProfilePicture.gameObject.SetActive(false);
                UserName.gameObject.SetActive(false);
                return;
            }

            // The picture stays hidden until the callback delivers a texture; a null texture
            // leaves it hidden.
            UserName.gameObject.SetActive(true);

            Action<Texture2D> callback = (tex) =>
            {
                if(tex == null)
                {
                    return;
                }

                // Freeing the earlier picture also hides the name, so both are shown again right
                // after.
                DisposeUserPicture();
                ProfilePicture.gameObject.SetActive(true);
                UserName.gameObject.SetActive(true);
                // The sprite covers the whole texture with a centred pivot.
                _userPicture = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
                ProfilePicture.overrideSprite = _userPicture;
            };

            data.RequestDisplayPicture(callback);
            UserName.text = data.GetDisplayName();
        }
    }
}
