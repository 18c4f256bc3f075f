/*
 * Reads and writes the application's string settings under one per-user registry key, and exposes
 * typed helpers built on that store for the license-agreement flag, install paths, feedback timing
 * and feature toggles. Every read and write goes through the GetValue and SetValue overloads,
 * which open the key under CurrentUser, create it when it is absent, and close it again in a
 * finally block. Dates are stored either as formatted text or as file-time numbers, depending on
 * the setting. The Enable methods first persist a flag as "1" or "0" and then push the same value
 * into a running singleton, so the stored value and the live behavior change together.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Fences
{
	class RegistryUtils
	{
        private string regName = "PELNEVAN-Fences"; 
        /// <summary>
        /// Returns true only when the "EULA Agreed" value exists and its text is exactly "1". A
        /// missing key is created as a side effect, and then the method reports false.
        /// </summary>
        internal static bool IsEULAAgreed()
		{
			Microsoft.Win32.RegistryKey rk = null;
			Microsoft.Win32.RegistryKey k = null;
			try
			{
				rk = Microsoft.Win32.Registry.CurrentUser;
                k = rk.OpenSubKey(ROOT_KEY_PATH, false);
				if(k == null)
                    k = rk.CreateSubKey(ROOT_KEY_PATH);

				if(k != null)
				{
					object o = k.GetValue("EULA Agreed");
					if(o != null && o.ToString() == "1")
						return true;
				}
				return false;
			}
			finally
			{
				if(k != null)
					k.Close();
				if(rk != null)
					rk.Close();
			}
		}
		/// <summary>
		/// Always returns true, whatever the two SetValue calls report.
		/// </summary>
		internal static bool SetEULAAgreed()
		{
			SetValue("EULA Agreed", "1");
            // The agreement date is written as text in the dd-MM-yyyy HH:mm:ss format, and
            // GetInstallationDate parses it back with that exact pattern, so the two must stay in
            // step.
            SetValue("EULA Agreed Date", System.DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
            
            return true;
		}

		/// <summary>
		/// Records the folder and the full path of the running executable as two separate values.
		/// </summary>
		public static void SetInstallationPaths()
		{
			FileInfo fi = new FileInfo(Application.ExecutablePath);
			SetValue("Installation Dir", fi.Directory.FullName);
			SetValue("Installation File", fi.FullName);
		}
		#region values

        public const string APPLICATION_NAME = "PELNEVAN-Fences";

		private const string ROOT_KEY_PATH = @"Software\PELNEVAN-Solutions\PELNEVAN-Fences";


		/// <summary>
		/// Shortcut that targets the application's root key.
		/// </summary>
		internal static bool SetValue(string name, string value)
		{
			return SetValue(ROOT_KEY_PATH, name, value);
		}
		/// <summary>
		/// Returns false when the key cannot be opened or created, or when any exception occurs;
		/// exceptions are logged and never thrown to the caller.
		/// </summary>
		internal static bool SetValue(string key, string name, string value)
		{
			Microsoft.Win32.RegistryKey rk = null;
			Microsoft.Win32.RegistryKey k = null;
			try
			{
				// A null value is stored as an empty string.
				if(value == null)
					value = "";
				rk = Microsoft.Win32.Registry.CurrentUser;
                // The key is opened writable, because the value is written into it below.
                k = rk.OpenSubKey(key, true);
				if(k == null)
					k =  rk.CreateSubKey(key);

				if(k != null)
                {
                    k.SetValue(name, value);
					return true;
                }
				return false;
			}
			catch(Exception ex)
			{
				Common.AddToErrorLog(ex);
				return false;
			}
			finally
			{
				if(k != null)
					k.Close();
				if(rk != null)
					rk.Close();
			}
		}
		internal static string GetValue(string name)
		{
			return GetValue(ROOT_KEY_PATH, name);
		}
		/// <summary>
		/// Returns null when the name is null or the value is absent, and otherwise the value's
		/// ToString text. This method has no catch, so registry errors reach the caller.
		/// </summary>
		internal static string GetValue(string key, string name)
		{
			Microsoft.Win32.RegistryKey rk = null;
			Microsoft.Win32.RegistryKey k = null;
			try
			{
				rk = Microsoft.Win32.Registry.CurrentUser;
				k = rk.OpenSubKey(key, false);
				// Reading a missing key creates it, so the key exists after the first read.
				if(k == null)
					k =  rk.CreateSubKey(key);

				if(k != null && name != null)
				{
					object o = k.GetValue(name);
					if(o != null)
						return o.ToString();
				}
				return null;
			}
            finally
			{
				if(k != null)
					k.Close();
				if(rk != null)
					rk.Close();
			}
		}

        /// <summary>
        /// True only when "FeedbackDate" parses as a long that DateTime.FromFileTime accepts.
        /// Missing or malformed text gives false, because the parse exception is swallowed.
        /// </summary>
        public static bool GotFeedback()
        {
            bool retVal = false;

            string val = RegistryUtils.GetValue("FeedbackDate");
            if (val != null)
            {
                try
                {
                    long dateValue = long.Parse(val);
                    DateTime d = DateTime.FromFileTime(dateValue);
                    retVal = true;
                }
                catch (Exception)
                {
                }
            }

            return retVal;
        }

        /// <summary>
        /// Uses DateTime.MinValue as the marker for a missing or unreadable "NextFeedbackDate";
        /// GetNextFeedBack tests for it.
        /// </summary>
        private static DateTime GetNextFeedbackValue()
        {
            DateTime retVal = DateTime.MinValue;
            try
            {
                string val = RegistryUtils.GetValue("NextFeedbackDate");
                if (val != null)
                {
                    long dateValue = long.Parse(val);
                    DateTime d = DateTime.FromFileTime(dateValue);
                    retVal = d;
                }
            }
            catch(Exception)
            { }
            return retVal; 
        }

        /// <summary>
        /// The date is stored as its file-time number in text form, the same form the readers parse
        /// with long.Parse and FromFileTime.
        /// </summary>
        public static void SetNextFeedbackValue(DateTime value)
        {
            try
            {
                RegistryUtils.SetValue("NextFeedbackDate", value.ToFileTime().ToString());
            }
            catch (Exception)
            { }
        }

        public static void SetFeedbackdate(DateTime value)
        {
            try
            {
                RegistryUtils.SetValue("FeedbackDate", value.ToFileTime().ToString());
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The first call that finds no readable agreement date stores the current time, so later
        /// calls return that same moment as the installation date. Text that does not match the
        /// format, parsed with the current culture because the provider is null, is overwritten in
        /// the same way.
        /// </summary>
        public static DateTime GetInstallationDate()
        {
            DateTime retDate = System.DateTime.Now;
            string format = "dd-MM-yyyy HH:mm:ss";
            
            try
            {
                string v = RegistryUtils.GetValue("EULA Agreed Date");
                if (v != null)
                {
                    DateTime res = DateTime.ParseExact(v.ToString(),format, null); 
                    retDate = res;
                }
                else
                {
                    RegistryUtils.SetValue("EULA Agreed Date", retDate.ToString(format));
                }
            }
            catch(Exception ex)
            {
                RegistryUtils.SetValue("EULA Agreed Date", retDate.ToString(format));
            }
          
            return retDate;
        }

        /// <summary>
        /// Returns DateTime.MaxValue once feedback has been recorded. Otherwise it returns the
        /// stored next date, or, when none is stored, a time derived from the installation date.
        /// </summary>
        public static DateTime GetNextFeedBack()
        {
            DateTime retVal = DateTime.MaxValue;
            
            if (!GotFeedback())
            {
                DateTime val = RegistryUtils.GetNextFeedbackValue();
                
                if (val == DateTime.MinValue)
                {
                    //we should calcuate based on what the installation date is.
                    DateTime instDate = GetInstallationDate();
                    TimeSpan span = System.DateTime.Now - instDate;
                    
                    // More than three days since installation schedules the prompt five minutes
                    // from now.
                    if (span.TotalDays > 3)
                    {
                        //ask after 5 minutes
                        retVal = System.DateTime.Now.AddMinutes(5);
                    }
                    else
                    {
                        // 2880 minutes is 48 hours, so the prompt lands 48 hours after
                        // installation. For example, at 600 minutes since install this gives now
                        // plus 2280 minutes. Between two and three days the result is already in
                        // the past.
                        int diff = 2880;
                        retVal = System.DateTime.Now.AddMinutes(diff - span.TotalMinutes);
                    }   
                }
                else
                {
                    retVal = val;
                }  
            }
            return retVal;
        }

        ///Configurations
        public static bool RunAtStartupEnabled()
        {
            // Reads the per-user Run list that Windows uses to start programs at logon.
            Microsoft.Win32.RegistryKey rk = null;
            
            try
            {
                rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (rk != null)
                {

                    // Startup counts as enabled only if the entry under the application name
                    // points at this executable; ToUpper on both sides makes the path comparison
                    // ignore case.
                    object o = rk.GetValue(RegistryUtils.APPLICATION_NAME);

                    if (o != null)
                        return o.ToString().ToUpper() == Application.ExecutablePath.ToUpper();
                }
            }
            catch (Exception)
            {
            }

            finally
            {
                if (rk != null)
                    rk.Close();
            }
            return false;
        }

        /// <summary>
        /// Adds or removes this executable's entry in the per-user Run list; errors are logged and
        /// not thrown.
        /// </summary>
        public static void EnableRunAtStartup(bool enable)
        {
            
            Microsoft.Win32.RegistryKey rk = null;
            
            try
            {
                rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (rk != null)
                {
                    if (enable)
                    {
                        rk.SetValue(RegistryUtils.APPLICATION_NAME, Application.ExecutablePath);
                    }
                    else
                    {
                        // The false argument makes removal quiet when no entry exists.
                        rk.DeleteValue(RegistryUtils.APPLICATION_NAME, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
        }

        /// <summary>
        /// Returns null when the setting was never stored, so callers can tell "unset" from "off"
        /// and pick their own default.
        /// </summary>
        public static bool? DesktopDoubleClickEnabled()
        {
            string val = RegistryUtils.GetValue("EnableDesktopDoubleClick");
            if (val == null) return null;

            return val == "1";
        }

        public static void EnableDesktopDoubleClick(bool enable)
        {
            RegistryUtils.SetValue("EnableDesktopDoubleClick", enable ? "1" : "0");
            // Applies the new flag to the running DesktopClicks instance immediately, after it has
            // been saved.
            DesktopClicks.Instance.DesktopDoubleClickEnabled = enable;
        }

        public static bool? SyncShortcutsEnabled()
        {
            string val = RegistryUtils.GetValue("SyncShortcuts");
            if (val == null) return null;

            return val == "1";
        }
        public static void EnableSyncShortcuts(bool enable)
        {
            RegistryUtils.SetValue("SyncShortcuts", enable ? "1" : "0");
            FileSystsemSync.Instance.Enabled = enable;
        }
        
        public static bool? SyncNewShortcutsEnabled()
        {
            string val = RegistryUtils.GetValue("SyncNewShortcuts");
            if (val == null) return null;

            return val == "1";
        }
        public static void EnableSyncNewShortcuts(bool enable)
        {
            RegistryUtils.SetValue("SyncNewShortcuts", enable ? "1" : "0");
            FileSystsemSync.Instance.EnableNewItemsEvent = enable;
        }
        
        /// <summary>
        /// Unlike the nullable getters, an unset value here reads as enabled.
        /// </summary>
        public static bool AutoProxyEnabled()
        {
            string val = RegistryUtils.GetValue("NetworkChangeNotify");
            if (val == null) return true;

            return val == "1";
        }
        public static void EnableAutoProxy(bool enable)
        {
            RegistryUtils.SetValue("NetworkChangeNotify", enable ? "1" : "0");
            global::AutoProxy.AutoProxyManager.Instance.Enabled = enable;
        }

        /// <summary>
        /// An unset value also reads as enabled; this setting is only stored, with no live object
        /// updated.
        /// </summary>
        public static bool HideIconsOnStartupEnabled()
        {
            string val = RegistryUtils.GetValue("HideIconsOnStartup");
            if (val == null) return true;

            return val == "1";
        }
        public static void EnableHideIconsOnStartup(bool enable)
        {
            RegistryUtils.SetValue("HideIconsOnStartup", enable ? "1" : "0");
        }
        #endregion
	}
}
