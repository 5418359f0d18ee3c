/*
 * Keeps a PasswordBox and a bindable SecureString Password property in step in both directions.
 * When the user types, the box's PasswordChanged handler copies SecurePassword into Password. When
 * Password changes, the callback writes the value into the box, but only while the box is still
 * empty. During that write IsChangingInternally is set, so the handler ignores the change it
 * caused. This avoids a feedback loop between the two.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace CapPerformer.Other
{
    public class PasswordBoxBehavior : Behavior<PasswordBox>
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(SecureString), typeof(PasswordBoxBehavior), new PropertyMetadata(default(SecureString), PasswordPropertyChanged));

        /// <summary>
        /// True only while the callback is writing into the box.
        /// </summary>
        public bool IsChangingInternally { get; set; }

        public SecureString Password
        {
            get => (SecureString)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PasswordChanged += OnAssociatedObject_OnPasswordChanged;
        }

        private void OnAssociatedObject_OnPasswordChanged(object sender, RoutedEventArgs args)
        {
            if (IsChangingInternally)
                return;

            Password = ((PasswordBox) sender).SecurePassword;
        }

        private static void PasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (PasswordBoxBehavior) d;
            var passwordBox = self.AssociatedObject;

            // A box that already holds text is never overwritten. A value the user just typed also
            // returns here, so it is not echoed back.
            if (passwordBox.SecurePassword.Length != 0)
                return;

            IntPtr unmanagedString = IntPtr.Zero;

            try
            {
                string newValue = string.Empty;

                if (e.NewValue != null)
                {
                    unmanagedString = Marshal.SecureStringToGlobalAllocUnicode((SecureString) e.NewValue);
                    newValue = Marshal.PtrToStringUni(unmanagedString);
                }

                // Set just before the assignment, because setting Password raises PasswordChanged
                // synchronously.
                self.IsChangingInternally = true;
                passwordBox.Password = newValue;
            }
            finally
            {
                self.IsChangingInternally = false;
                // Zeroes the unmanaged plain-text copy before freeing it, so the password does not
                // stay in memory.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}
