using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using CapPerformer.Other;
using CapPerformer.Services;
using Xunit;

namespace CapPerformer.Tests
{
    public class SettingsProviderTests
    {
        [Fact]
        public void EveryValueOutlivesTheProviderAndThePasswordIsKeptProtected()
        {
            // As App.App_OnStartup does before anything is saved.
            Directory.CreateDirectory(Configuration.CapPerformerInfoTempDir);
            var unique = Guid.NewGuid().ToString("N");
            var number = new Random().Next(10, 1000);
            var first = new SettingsProvider
            {
                AdditionalAttribute1 = "Gazetta " + unique,
                AdditionalAttribute2 = "Kapsel " + unique,
                ConnectWebsiteAddress = "http://localhost/" + unique,
                ConnectWebsiteLogin = "collector" + unique,
                DefaultExtension = unique,
                DefaultFolderWithCollection = "/caps/" + unique,
                DefaultFolderWithScan = "/scans/" + unique,
                DefaultScanExtension = unique,
                FilteredPicturesListViewHeight = number + 0.5,
                RadiusOfCapturedImage = number,
                ShowConfirmDialogBeforeDeleteCap = number % 2 == 0,
                ShowConfirmDialogBeforeSaveCap = number % 2 == 1,
                SizeOfReadyImage = number + 1
            };
            var password = new SecureString();
            foreach (var c in "pa55-" + unique) password.AppendChar(c);
            first.ConnectWebsitePassword = password;

            var second = new SettingsProvider();

            Assert.Equal("Gazetta " + unique, second.AdditionalAttribute1);
            Assert.Equal("Kapsel " + unique, second.AdditionalAttribute2);
            Assert.Equal("http://localhost/" + unique, second.ConnectWebsiteAddress);
            Assert.Equal("collector" + unique, second.ConnectWebsiteLogin);
            Assert.Equal(unique, second.DefaultExtension);
            Assert.Equal("/caps/" + unique, second.DefaultFolderWithCollection);
            Assert.Equal("/scans/" + unique, second.DefaultFolderWithScan);
            Assert.Equal(unique, second.DefaultScanExtension);
            Assert.Equal(number + 0.5, second.FilteredPicturesListViewHeight);
            Assert.Equal(number, second.RadiusOfCapturedImage);
            Assert.Equal(number % 2 == 0, second.ShowConfirmDialogBeforeDeleteCap);
            Assert.Equal(number % 2 == 1, second.ShowConfirmDialogBeforeSaveCap);
            Assert.Equal(number + 1, second.SizeOfReadyImage);
            Assert.Equal("pa55-" + unique, Marshal.PtrToStringUni(Marshal.SecureStringToGlobalAllocUnicode(second.ConnectWebsitePassword)));
            var stored = RegistrySettings.Get<byte[]>(nameof(SettingsProvider.ConnectWebsitePassword));
            Assert.DoesNotContain(unique, Encoding.UTF8.GetString(stored));
        }
    }
}
