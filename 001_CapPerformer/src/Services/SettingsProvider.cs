using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using CapPerformer.Other;
using JetBrains.Annotations;
using Microsoft.Win32;

namespace CapPerformer.Services
{
    /// <summary>
    /// Settings are kept in XML under local application data. The password is stored separately in
    /// the registry.
    /// </summary>
    public class SettingsProvider
    {
        private readonly string _settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CapPerformer", "settings.xml");

        /// <summary>
        /// This class caches the value, if we open 2 times the settings, and the first closing will update the application settings, then the second closing will not have changes, because it saves the original value only that was cached - so we have to trash it.....
        /// </summary>
        [CanBeNull]
        private UserSettings _userSettings;

        /// <summary>
        /// Loaded lazily on first access. Reload drops the cache so the next access rereads the
        /// file.
        /// </summary>
        [NotNull]
        private UserSettings UserSettings => _userSettings ?? (_userSettings = Load());

        #region Public properties

        public string AdditionalAttribute1
        {
            get => UserSettings.AdditionalAttribute1;
            set
            {
                // An unchanged value skips the write. Every real change saves the whole file
                // immediately.
                if (UserSettings.AdditionalAttribute1 == value)
                {
                    return;
                }
                UserSettings.AdditionalAttribute1 = value;
                Save();
            }
        }

        public string AdditionalAttribute2
        {
            get => UserSettings.AdditionalAttribute2;
            set
            {
                if (UserSettings.AdditionalAttribute2 == value)
                {
                    return;
                }
                UserSettings.AdditionalAttribute2 = value;
                Save();
            }
        }

        public string ConnectWebsiteAddress
        {
            get => UserSettings.ConnectWebsiteAddress;
            set
            {
                if (UserSettings.ConnectWebsiteAddress == value)
                {
                    return;
                }
                UserSettings.ConnectWebsiteAddress = value;
                Save();
            }
        }

        public string ConnectWebsiteLogin
        {
            get => UserSettings.ConnectWebsiteLogin;
            set
            {
                if (UserSettings.ConnectWebsiteLogin == value)
                {
                    return;
                }
                UserSettings.ConnectWebsiteLogin = value;
                Save();
            }
        }

        /// <summary>
        /// Save Unicode string into the registry as binary data
        /// </summary>
        public SecureString ConnectWebsitePassword
        {
            get
            {
                // A missing registry value yields an empty, read-only password.
                var hash = RegistrySettings.Get<byte[]>(nameof(ConnectWebsitePassword));
                var dataAsString = hash == null ? string.Empty : Protector.UnprotectAsString(hash);
                var password = new SecureString();
                foreach (var c in dataAsString)
                {
                    password.AppendChar(c);
                }
                password.MakeReadOnly();
                return password;
            }
            set
            {
                var valuePtr = IntPtr.Zero;
                try
                {
                    valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                    var hash = Protector.Protect(Marshal.PtrToStringUni(valuePtr));
                    RegistrySettings.Set(nameof(ConnectWebsitePassword), hash, RegistryValueKind.Binary);
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                }
            }
        }

        public string DefaultExtension
        {
            get => UserSettings.DefaultExtension;
            set
            {
                if (UserSettings.DefaultExtension == value)
                {
                    return;
                }
                UserSettings.DefaultExtension = value;
                Save();
            }
        }

        public string DefaultFolderWithCollection
        {
            get => UserSettings.DefaultFolderWithCollection;
            set
            {
                if (UserSettings.DefaultFolderWithCollection == value)
                {
                    return;
                }
                UserSettings.DefaultFolderWithCollection = value;
                Save();
            }
        }

        public string DefaultFolderWithScan
        {
            get => UserSettings.DefaultFolderWithScan;
            set
            {
                if (UserSettings.DefaultFolderWithScan == value)
                {
                    return;
                }
                UserSettings.DefaultFolderWithScan = value;
                Save();
            }
        }

        public string DefaultScanExtension
        {
            get => UserSettings.DefaultScanExtension;
            set
            {
                if (UserSettings.DefaultScanExtension == value)
                {
                    return;
                }
                UserSettings.DefaultScanExtension = value;
                Save();
            }
        }

        public double FilteredPicturesListViewHeight
        {
            get => UserSettings.FilteredPicturesListViewHeight;
            set
            {
                if (UserSettings.FilteredPicturesListViewHeight == value)
                {
                    return;
                }
                UserSettings.FilteredPicturesListViewHeight = value;
                Save();
            }
        }

        public int RadiusOfCapturedImage
        {
            get => UserSettings.RadiusOfCapturedImage;
            set
            {
                if (UserSettings.RadiusOfCapturedImage == value)
                {
                    return;
                }
                UserSettings.RadiusOfCapturedImage = value;
                Save();
            }
        }

        public bool ShowConfirmDialogBeforeDeleteCap
        {
            get => UserSettings.ShowConfirmDialogBeforeDeleteCap;
            set
            {
                if (UserSettings.ShowConfirmDialogBeforeDeleteCap == value)
                {
                    return;
                }
                UserSettings.ShowConfirmDialogBeforeDeleteCap = value;
                Save();
            }
        }

        public bool ShowConfirmDialogBeforeSaveCap
        {
            get => UserSettings.ShowConfirmDialogBeforeSaveCap;
            set
            {
                if (UserSettings.ShowConfirmDialogBeforeSaveCap == value)
                {
                    return;
                }
                UserSettings.ShowConfirmDialogBeforeSaveCap = value;
                Save();
            }
        }

        public int SizeOfReadyImage
        {
            get => UserSettings.SizeOfReadyImage;
            set
            {
                if (UserSettings.SizeOfReadyImage == value)
                {
                    return;
                }
                UserSettings.SizeOfReadyImage = value;
                Save();
            }
        }

        #endregion

        public void Reload()
        {
            _userSettings = null;
        }

        /// <summary>
        /// Writes the cached settings, loading them from the file first if they are not yet cached.
        /// </summary>
        public void Save()
        {
            Serializer.Serialize(UserSettings, _settingsPath);
        }

        [NotNull]
        private UserSettings Load()
        {
            // A missing file gives default settings, which are not written until Save.
            if (new FileInfo(_settingsPath).Exists == false)
            {
                return new UserSettings();
            }

            Serializer.Deserialize(out UserSettings userSettings, _settingsPath);
            return userSettings;
        }
    }
}
