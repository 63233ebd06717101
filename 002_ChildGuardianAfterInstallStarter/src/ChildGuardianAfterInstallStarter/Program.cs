/*
 * Runs after setup with an INSTALL or UNINSTALL argument, installs or removes the service
 * executable that sits beside this program, starts or stops it, and shows the gathered status text
 * in Form1. Each step has its own try/catch, so a failure is added to the report and the next step
 * still runs. Installing registers and commits the service, starts it, launches the info and
 * register programs, and on first install writes an encrypted date under HKEY_LOCAL_MACHINE.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using DALDAZA;

namespace ChildGuardianAfterInstallStarter
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      string msg = "";
      // Every argument is checked, so if both INSTALL and UNINSTALL are passed, the later one's
      // report replaces msg; with no known argument msg stays empty and the form still opens.
      foreach (string str in args)
        switch (str)
        {
          case "INSTALL":
            msg = StartAfterInstall();
            break;
          case "UNINSTALL":
            msg = StartAfterUnInstall();
            break;
        }

      Application.Run(new Form1(msg));
    }


    private static string StartAfterUnInstall()
    {
      string str = "";

      // The service executable is found next to this program's own assembly, not in the current
      // working directory.
      string exe_path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ChildGuardianService.exe");

      string[] arg = new[] { "/LogFile=ChildGuardianServiceUninstall.log" };
      IDictionary savedState = new Hashtable();

      ServiceController sc = new ServiceController(Constans.ServiceName);
      // A stop failure, such as when the service is not running, is recorded and the uninstall is
      // still tried.
      try
      {
        sc.Stop();
        str += "Stopped service " + Constans.ServiceName + " service: OK" + Environment.NewLine;
      }
      catch (Exception ex)
      {
        str += "Cannot stop service " + Constans.ServiceName + " service: " + ex.Message + Environment.NewLine;
      }

      try
      {
        // UseNewContext gives the installer a fresh context, which is built from the /LogFile
        // argument in arg.
        AssemblyInstaller installer = new AssemblyInstaller(exe_path, arg) { UseNewContext = true };
        installer.Uninstall(savedState);
        str += "Successfully uninstalled service: OK" + Environment.NewLine;
      }
      catch (Exception ex)
      {
        str += "Cannot uninstall service " + ex.Message + Environment.NewLine;
      }
   
      return str;
    }

    public static string StartAfterInstall()
    {
      string res = "";
      string exe_dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string exe_path = Path.Combine(exe_dir, "ChildGuardianService.exe");
      string[] arg = new[] { "/LogFile=ChildGuardianService.log" };
      IDictionary savedState = new Hashtable();

      try
      {
        AssemblyInstaller installer = new AssemblyInstaller(exe_path, arg) { UseNewContext = true };
        // If Install throws, Rollback undoes the partial work using the same savedState, and the
        // rethrow skips Commit and sends the message to the outer catch.
        try
        {
          installer.Install(savedState);
        }
        catch
        {
          installer.Rollback(savedState);
          throw;
        }
        installer.Commit(savedState);
        res += "Successfully installed service: OK" + Environment.NewLine;
      }
      catch (Exception ex)
      {
        res += "Cannot install service " + ex.Message + Environment.NewLine;
      }

      // The start is tried even when the install failed, so a service that is already installed
      // can still be started.
      var sc = new ServiceController(Constans.ServiceName);
      try
      {
        sc.Start();
        res += "Started service " + Constans.ServiceName + " service: OK" + Environment.NewLine;
      }
      catch (Exception ex)
      {
        res += "Cannot start service " + Constans.ServiceName + " service: " + ex.Message + Environment.NewLine;
      }

      exe_path = Path.Combine(exe_dir, "ChildGuardianServiceInfo.exe");
      try
      {
        ProcessAsUser.Launch(exe_path);
        res += "Successfully started Info: OK" + Environment.NewLine;
      }
      catch (Exception ex)
      {
        res += "Cannot start Info " + ex.Message + Environment.NewLine;
      }

      exe_path = Path.Combine(exe_dir, "ChildGuardianRegister.exe");
      try
      {

        System.Diagnostics.Process.Start(exe_path);
        res += "Successfully started Register: OK" + Environment.NewLine;
      }
      catch (Exception ex)
      {
        res += "Cannot start Register " + ex.Message + Environment.NewLine;
      }

      try
      {

        Console.WriteLine("T");
        Microsoft.Win32.RegistryKey zRkReg = Microsoft.Win32.Registry.LocalMachine;
      
        // The value is written only when the subkey is missing, so a reinstall keeps the first
        // date; without write rights to LocalMachine the catch records the error.
        if (zRkReg.OpenSubKey("Software\\AllaTix\\ReaInsMed") == null)
        {
          zRkReg.CreateSubKey("Software\\AllaTix\\ReaInsMed").SetValue("ReaInsDat", Rijndael.EncryptSimple(DateTime.Today.ToString("yyyy-MM-dd")));
          res += "Register OK - created ok";
        
        }
        // This is added in both branches without a newline, so the first install reports "Register
        // OK - created okRegister OK".
        res += "Register OK";

      }
      catch (Exception ex)
      {
        res += "Register error: " + ex.Message;
      }

      return res;
    }
  
  
  }
}
