/*
 * Decides whether the current user gets extended rights. The constructor reads the first *.gsl
 * file in the working directory, if there is one, and stores whether its rights record is valid.
 * IsSuperUser is also true whenever a debugger is attached, and IsSuperUserVisible turns that into
 * a WPF visibility.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Prinetro.FlashLed2.Servicetool.UI.Configuration
{
    public class UserRightsHandler
    {
        private bool? _isSuperUser;

        /// <summary>
        /// With no rights file, _isSuperUser stays null and counts as false.
        /// </summary>
        public bool IsSuperUser => Debugger.IsAttached || (_isSuperUser ?? false);

        public UserRightsHandler()
        {
            var file = GetUserRightsFilePath();
            if (file != null)
            {
                var rightsFile = UserRightFile.GetUserRightFile(File.ReadAllText(file));

                _isSuperUser = rightsFile!.IsValid;
            }
        }

        public Visibility IsSuperUserVisible => IsSuperUser ? Visibility.Visible : Visibility.Collapsed;

        public void CreateUserRightsFile(DateTimeOffset validUntil, string file)
        {
            UserRightFile.WriteUserRightFile(file, validUntil);
        }

        private string? GetUserRightsFilePath()
        {
            return Directory.GetFiles(".", "*.gsl").FirstOrDefault();
        }
    }
}
