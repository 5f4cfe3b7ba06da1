/*
 * Windows helpers for the installer: they check whether the process runs as administrator, open
 * the machine-wide registry, write and remove the Programs and Features entry, find controls by
 * type, force-delete files and extract embedded resources. The two registry methods both start
 * from LocalRegistryKey and Constants.uninstallRegKeyPath. Create writes the subkey named by
 * InstallerGUID, and Remove deletes that same subkey. Failures are raised as exceptions whose
 * messages are albl_ keys, which CSLocalization.GetText can translate.
 */
namespace ZendaTix
{
  using Microsoft.Win32;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;
  using System.Security.Principal;
  using System.Windows.Forms;

  internal static class Extensions
  {
    /// <summary>
    /// Returns true only when the current token is in the Administrators role. Under UAC, a process
    /// run by an admin that is not elevated gets false.
    /// </summary>
    public static bool IsAdministrator
    {
      get
      {
        using (WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent())
        {
          WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
          return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }
      }
    }

    /// <summary>
    /// On 64-bit Windows the 64-bit view is chosen, so a 32-bit process reaches the native keys
    /// instead of the redirected ones. Each get opens a new handle.
    /// </summary>
    public static RegistryKey LocalRegistryKey
    {
      get
      {
        RegistryKey localKey;
        if (Environment.Is64BitOperatingSystem)
        {
          localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        }
        else
        {
          localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }

        return localKey;
      }
    }

    public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
    {
      if (source == null)
      {
        throw new ArgumentNullException(nameof(source));
      }

      // A List<T> target uses its own AddRange. Any other collection receives the elements one at
      // a time. A null target falls to the default branch and throws on its first Add; if source
      // is empty, nothing is thrown.
      switch (target)
      {
        case List<T> list:
          list.AddRange(source);
          break;
        default:
          foreach (T element in source)
          {
            target.Add(element);
          }
          break;
      }
    }

    public static void CreateUninstallerToProgramsAndFeatures()
    {
      using (RegistryKey uninstallKey = Extensions.LocalRegistryKey.OpenSubKey(Constants.uninstallRegKeyPath, true))
      {
        if (uninstallKey == null)
        {
          throw new Exception("albl_Uninstall_registry_key_not_found");
        }

        // Every failure inside this block, including the albl_ exceptions thrown here, is wrapped
        // in one outer exception that keeps the original as its inner exception.
        try
        {
          RegistryKey applicationKey = null;
          try
          {
            // Reuses an existing entry, so running this a second time overwrites the values
            // instead of failing.
            applicationKey =
              uninstallKey.OpenSubKey(Constants.InstallerGUID, true)
              ?? uninstallKey.CreateSubKey(Constants.InstallerGUID);
            if (applicationKey == null)
            {
              throw new Exception("albl_Unable_to_create_uninstaller" + " '" + Constants.uninstallRegKeyPath + "\\" + Constants.InstallerGUID + "'");
            }

            // For example, "C:\app\CS_Library.exe" becomes "C:\app\CS_LibraryUpdate.exe". If the
            // executable has another name, the path is left unchanged.
            string uninstallPath = Application.ExecutablePath.Replace(Constants.FileNameInstaller, Constants.FileNameInstallerUpdate);
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            // ToString(1) gives only the major number. Version 2022.1.x.x displays as "2022i",
            // while 2022.0.x.x displays as "2022".
            applicationKey.SetValue("DisplayName", string.Format("Tekla Structures {0} Rentalin Library", version.Minor == 1 ? version.ToString(1) + "i" : version.ToString(1)));
            applicationKey.SetValue("ApplicationVersion", version.ToString());
            applicationKey.SetValue("Publisher", Constants.Rentalin);
            applicationKey.SetValue("DisplayIcon", Application.ExecutablePath);
            applicationKey.SetValue("DisplayVersion", version.ToString());
            applicationKey.SetValue("URLInfoAbout", "http://www.vendor.example");
            applicationKey.SetValue("Contact", "info@vendor.example");
            applicationKey.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
            applicationKey.SetValue("UninstallString", string.Format("{0} {1} {2}", uninstallPath, Constants.ApplicationManagerUninstall, Constants.ApplicationUpdateInstaller));
            applicationKey.SetValue("ModifyPath", string.Format("{0} {1} {2}", uninstallPath, Constants.ApplicationManagerRepair, Constants.ApplicationUpdateInstaller));
            applicationKey.SetValue("Language", Constants.InstallLanguage, RegistryValueKind.QWord);
          }
          finally
          {
            // Closes the key even when a SetValue call throws. The null check covers a failure
            // that happens before the key was assigned.
            applicationKey?.Close();
          }
        }
        catch (Exception caughtException)
        {
          throw new Exception("albl_An_error_occurred_writing_uninstall_information_to_the_registry", caughtException);
        }
      }
    }

    /// <summary>
    /// Searches depth-first and adds each parent before its descendants. Only direct children are
    /// checked unless getAllChild is true, and mainControl itself is never tested.
    /// </summary>
    public static List<T> FindControlByType<T>(this Control mainControl, bool getAllChild = false) where T : Control
    {
      List<T> controls = new List<T>();
      for (int index = 0; index < mainControl.Controls.Count; ++index)
      {
        if (mainControl.Controls[index] is T control)
        {
          controls.Add(control);
        }

        if (getAllChild)
          controls.AddRange(Extensions.FindControlByType<T>(mainControl.Controls[index], getAllChild));
      }

      return controls;
    }

    public static void ForceDeleteFile(string path)
    {
      FileInfo fileInfo = new FileInfo(path);
      ForceDeleteFile(fileInfo);
    }

    /// <summary>
    /// Force delete file even if it is marked "IsReadOnly"
    /// </summary>
    /// <param name="file"></param>
    public static void ForceDeleteFile(FileInfo file)
    {
      // Delete throws on a read-only file, so the flag is cleared first. A missing file is a
      // no-op.
      if (file.Exists)
      {
        file.IsReadOnly = false;
        file.Delete();
      }
    }

    public static void RemoveFromProgramsAndFeatures()
    {
      using (RegistryKey uninstallKey = Extensions.LocalRegistryKey.OpenSubKey(Constants.uninstallRegKeyPath, true))
      {
        if (uninstallKey == null)
        {
          throw new Exception("albl_Uninstall_registry_key_not_found");
        }

        try
        {
          // The key is opened only to test whether it exists, and it is closed before being
          // deleted. DeleteSubKey throws if the key has subkeys of its own.
          RegistryKey installerKey = uninstallKey.OpenSubKey(Constants.InstallerGUID, false);
          if (installerKey != null)
          {
            installerKey.Close();
            uninstallKey.DeleteSubKey(Constants.InstallerGUID);
          }
        }
        catch (Exception caughtException)
        {
          throw new Exception("albl_An_error_occurred_writing_uninstall_information_to_the_registry", caughtException);
        }
      }
    }

    public static void SaveResourceToDisk(this string resourceName, string fileToExtractTo)
    {
      // If the resource name is not found, the stream is null. The target file is then already
      // created empty before the Length access throws.
      using (Stream sStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
      using (FileStream fsOutput = new FileStream(fileToExtractTo, FileMode.Create))
      {
        byte[] lsBuffer = new byte[sStream.Length + 1];

        sStream.Read(lsBuffer, 0, Convert.ToInt32(sStream.Length));
        fsOutput.Write(lsBuffer, 0, lsBuffer.Length - 1);
        fsOutput.Flush();
        fsOutput.Close();

        sStream.Close();
      }
    }
  }
}
