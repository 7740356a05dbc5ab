using ALVARIO.Biometrics;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Server;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ALVARIO.Tests.Server
{
    /// <summary>The fingerprint name screen of the administration program (nothing opens it): its name rules.</summary>
    [Collection("server-service")]
    public class InfoFingerFormTests
    {
        static T Field<T>(object form, string name) => (T)typeof(InfoFingerForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        [Fact]
        public void NameMustBeGivenAndUniqueAndIsSavedOnlyWhenChanged()
        {
            var finger = new ALVARIOCredentialsSimpleFinger { FingerType = FingerTypes.Left | FingerTypes.Index };
            var existing = new List<string> { "1. Left index" };
            InfoFingerEventArgs saved = null;
            using (var form = new InfoFingerForm(finger, existing, (sender, e) => saved = e))
            {
                var name = Field<TextBox>(form, "textBoxName");
                var errors = Field<ErrorProvider>(form, "errorProviderName");
                var label = Field<Label>(form, "labelName");
                void Save() => typeof(InfoFingerForm).GetMethod("ButtonSave_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });

                // The default name takes the next free order.
                Assert.Equal("2. Left index", name.Text);
                Assert.Equal("2. Left index", finger.Name);

                name.Text = "1. Left index";
                Save();
                Assert.Equal(ALVARIO.Server.Resources.Errors.FingerNameAlreadyExists, errors.GetError(label));
                Assert.Null(saved);

                name.Text = "";
                Save();
                Assert.Equal(ALVARIO.Server.Resources.Errors.FingerNameRequired, errors.GetError(label));
                Assert.Null(saved);

                name.Text = "Work finger";
                Save();
                Assert.Equal("", errors.GetError(label));
                Assert.Equal("Work finger", saved.ALVARIOCredentials.Name);
            }
        }
    }
}
