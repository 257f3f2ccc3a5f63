/*
 * Checks that AccountServerManager keeps a device id, an account id and keyed local data, and that
 * SaveSession stores them so that a later manager built on the same folder reads them back. Every
 * manager in a test shares one temporary folder, and Dispose deletes it.
 */
using System;
using System.IO;
using BelbeTia.AccountServer;
using Xunit;
using P = BelbeTia.AccountServer.AccountServerManager.UserPropertyType;

namespace Game.Tests
{
    public class AccountLocalTests : IDisposable
    {
        /// <summary>
        /// A new Guid for each test instance keeps one test's saved session from reaching another.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "accountlocal-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Only the device id varies, so any other id or data a later manager reports must come
        /// from what an earlier one saved in the shared folder.
        /// </summary>
        AccountServerManager New(string deviceId)
        {
            return new AccountServerManager("http://127.0.0.1:9", "", "user", "pass", dir, deviceId, "app1");
        }

        public void Dispose()
        {
            // Recursive delete, because saved sessions may have left files beneath the folder; the
            // Exists check covers a test that never saved.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void LoginAndLogout()
        {
            var m = New("dev1");
            Assert.Equal("dev1", m.AccountId);
            Assert.False(m.IsLoggedIn);
            // An empty id is ignored: AccountId stays the device id and the user stays logged out.
            m.SetAccountId("");
            Assert.Equal("dev1", m.AccountId);
            m.SetAccountId("acc1");
            Assert.True(m.IsLoggedIn);
            m.ResetAccountId();
            Assert.False(m.IsLoggedIn);
            m.SetAccountId("acc1");
            m.SetLocalData(P.user_properties, "a=1;b=2");
            // ResetLocalData does more than clear data: it also logs out and falls back to the
            // device id, as the next three asserts check.
            m.ResetLocalData();
            Assert.False(m.IsLoggedIn);
            Assert.Equal("dev1", m.AccountId);
            Assert.Equal("", m.GetLocalData(P.user_properties));
        }

        [Fact]
        public void IdsAndLocalDataAreReadBackAfterSaveSession()
        {
            var m = New("dev1");
            m.SetAccountId("acc1");
            m.SetLocalData(P.user_properties, "a=1;b=2");
            Assert.Equal("a=1;b=2", m.GetLocalData(P.user_properties));
            m.SaveSession();

            // This manager is built with "dev2" but reports "dev1", so the saved session overrides
            // the constructor's device id; asking for key "b" returns "2" from "a=1;b=2".
            var n = New("dev2");
            Assert.Equal(new[] { "dev1", "acc1", "a=1;b=2", "2" },
                new[] { n.DeviceId, n.AccountId, n.GetLocalData(P.user_properties), n.GetLocalData(P.user_properties, "b") });
            Assert.True(n.IsLoggedIn);
            // The reset state is saved in turn, so the third manager reads back a logged-out
            // session with empty data.
            n.ResetLocalData();
            n.SaveSession();

            var o = New("dev3");
            Assert.Equal(new[] { "dev1", "dev1", "" }, new[] { o.DeviceId, o.AccountId, o.GetLocalData(P.user_properties) });
        }
    }
}
