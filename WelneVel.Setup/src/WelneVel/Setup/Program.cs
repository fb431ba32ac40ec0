/*
 * Runs as a setup step that opens the install folder and several shared data folders to the
 * Everyone account, then makes sure three bundled executables are allowed through Windows
 * Firewall. Main does the folder work first, builds a path-to-name dictionary, and hands it to
 * FirewallHelper.AddApps, which checks each path with IsAllowApp and calls AddApp only when that
 * check fails. Both prefer the newer policy object and its rule list, falling back to the older
 * manager's authorized-program list; the port methods use only the older manager's open-port list.
 * Every helper creates fresh COM objects on each call, so no firewall state is held between calls.
 */
using NetFwTypeLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;
using StringExtensions = WelneVel.CommonUtils.StringExtensions;

namespace WelneVel.Setup
{
    public static class FirewallHelper
    {
        /// <summary>
        /// Reads only the older manager's current profile; any COM failure while creating or
        /// querying the manager propagates to the caller.
        /// </summary>
        public static bool IsFireWallEnable()
        {
            INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            return netFwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
        }

        public static void AddPort(string friendlyName, int port, FirewallProtocolType protocolType)
        {
            INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            // The protocol defaults to ANY, so a FirewallProtocolType other than TCP or UDP looks
            // for, and creates, an entry with the ANY protocol.
            NET_FW_IP_PROTOCOL_ net_FW_IP_PROTOCOL_ = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
            if (protocolType == FirewallProtocolType.TCP)
            {
                net_FW_IP_PROTOCOL_ = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            }
            else if (protocolType == FirewallProtocolType.UDP)
            {
                net_FW_IP_PROTOCOL_ = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            }
            INetFwOpenPort netFwOpenPort = null;
            // Looks for an existing entry with the same port and protocol; for example, port 8080
            // TCP matches an 8080 TCP entry but not an 8080 UDP one.
            foreach (INetFwOpenPort netFwOpenPort2 in netFwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts)
            {
                if (netFwOpenPort2.Port == port && netFwOpenPort2.Protocol == net_FW_IP_PROTOCOL_)
                {
                    netFwOpenPort = netFwOpenPort2;
                    break;
                }
            }
            // A new entry is created only when nothing matched, so repeated calls add no
            // duplicates; the friendly name is applied to new entries only.
            if (netFwOpenPort == null)
            {
                INetFwOpenPort netFwOpenPort3 = (INetFwOpenPort)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwOpenPort"));
                netFwOpenPort3.Name = friendlyName;
                netFwOpenPort3.Port = port;
                netFwOpenPort3.Protocol = net_FW_IP_PROTOCOL_;
                netFwOpenPort3.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                netFwOpenPort3.Enabled = true;
                netFwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(netFwOpenPort3);
                return;
            }
            // An existing entry keeps its name and scope and is only switched on.
            netFwOpenPort.Enabled = true;
        }

        public static bool IsAllowPort(int port, FirewallProtocolType protocolType)
        {
            INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            // Same protocol mapping as AddPort, so both methods look for the same entry for a
            // given input.
            NET_FW_IP_PROTOCOL_ net_FW_IP_PROTOCOL_ = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
            if (protocolType == FirewallProtocolType.TCP)
            {
                net_FW_IP_PROTOCOL_ = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            }
            else if (protocolType == FirewallProtocolType.UDP)
            {
                net_FW_IP_PROTOCOL_ = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            }
            foreach (INetFwOpenPort netFwOpenPort in netFwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts)
            {
                // A matching entry that is disabled does not count, so a disabled port returns
                // false just as a missing one does.
                if (port == netFwOpenPort.Port && net_FW_IP_PROTOCOL_ == netFwOpenPort.Protocol && netFwOpenPort.Enabled)
                {
                    return true;
                }
            }
            return false;
        }

        private static void AddApp(string friendlyName, string executablePath)
        {
            // On the newer policy, the program's rule is found by path; when it exists it is
            // switched on and widened rather than replaced.
            INetFwPolicy2 netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            if (netFwPolicy != null)
            {
                INetFwRule rule_Internal = GetRule_Internal(netFwPolicy, executablePath);
                if (rule_Internal == null)
                {
                    // A new rule allows the program on all interface types for profile mask 6, the
                    // private (4) plus public (2) bits, with protocol 256, which the firewall API
                    // uses for any protocol.
                    INetFwRule netFwRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                    netFwRule.ApplicationName = executablePath;
                    netFwRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                    netFwRule.Enabled = true;
                    netFwRule.InterfaceTypes = "All";
                    netFwRule.Name = friendlyName;
                    netFwRule.Profiles = 6;
                    netFwRule.Protocol = 256;
                    netFwPolicy.Rules.Add(netFwRule);
                    return;
                }
                // An existing rule gets the same Enabled, InterfaceTypes and Profiles values as a
                // new one, so IsAllowApp sees it as allowed afterwards; its action, name and
                // protocol are left as they were.
                rule_Internal.Enabled = true;
                rule_Internal.InterfaceTypes = "All";
                rule_Internal.Profiles = 6;
                return;
            }
            else
            {
                // Older path: the program is looked up in the current profile's authorized list by
                // image path.
                INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
                INetFwAuthorizedApplication appAuth_Internal = GetAppAuth_Internal(netFwMgr, executablePath);
                if (appAuth_Internal == null)
                {
                    INetFwAuthorizedApplication netFwAuthorizedApplication = (INetFwAuthorizedApplication)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication"));
                    netFwAuthorizedApplication.Name = friendlyName;
                    netFwAuthorizedApplication.ProcessImageFileName = executablePath;
                    netFwAuthorizedApplication.Enabled = true;
                    netFwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(netFwAuthorizedApplication);
                    return;
                }
                appAuth_Internal.Enabled = true;
                return;
            }
        }

        private static bool IsAllowApp(string executablePath)
        {
            INetFwPolicy2 netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            if (netFwPolicy != null)
            {
                INetFwRule rule_Internal = GetRule_Internal(netFwPolicy, executablePath);
                // Counts as allowed only when the rule holds all three values AddApp writes; for
                // example, a rule with profile mask 7 or limited to one interface type fails, and
                // AddApp then rewrites it.
                return rule_Internal != null && rule_Internal.Enabled && string.Equals("All", rule_Internal.InterfaceTypes, StringComparison.InvariantCultureIgnoreCase) && rule_Internal.Profiles == 6;
            }
            else
            {
                INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
                INetFwAuthorizedApplication appAuth_Internal = GetAppAuth_Internal(netFwMgr, executablePath);
                return appAuth_Internal != null && appAuth_Internal.Enabled;
            }
        }

        /// <summary>
        /// Keys are executable paths and values are display names; a null or empty dictionary
        /// returns false without touching the firewall and leaves extraMsg unchanged.
        /// </summary>
        public static bool AddApps(Dictionary<string, string> appsDic, ref string extraMsg)
        {
            if (appsDic != null && appsDic.Count > 0)
            {
                try
                {
                    // Programs already allowed are skipped; an exception on any entry ends the
                    // loop, so later entries are not processed.
                    foreach (KeyValuePair<string, string> keyValuePair in appsDic)
                    {
                        string key = keyValuePair.Key;
                        string value = keyValuePair.Value;
                        if (!IsAllowApp(key))
                        {
                            AddApp(value, key);
                        }
                    }
                    extraMsg = "已将应用添加到防火墙例外列表";
                    return true;
                }
                catch (COMException)
                {
                    // A COMException still returns true, so the caller takes the success branch;
                    // only extraMsg carries the different text.
                    extraMsg = "windows防火墙未安装或者未正常工作";
                    return true;
                }
                catch (Win32Exception ex)
                {
                    // Win32Exception and any other exception return false, with the exception text
                    // appended to extraMsg.
                    extraMsg = "UAC用户取消等原因导致COM调用失败,异常信息:" + ex.ToString();
                    return false;
                }
                catch (Exception ex2)
                {
                    extraMsg = "防火墙设置失败,异常信息:" + ex2.ToString();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Only TCP and UDP remove anything; any other protocol type does nothing here, whereas
        /// AddPort maps it to ANY.
        /// </summary>
        public static void RemovePort(int port, FirewallProtocolType protocolType)
        {
            INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            if (protocolType == FirewallProtocolType.TCP)
            {
                netFwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Remove(port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
                return;
            }
            if (protocolType == FirewallProtocolType.UDP)
            {
                netFwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Remove(port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
            }
        }

        /// <summary>
        /// Works only on the older profile's authorized list, matched by path.
        /// </summary>
        public static void RemoveApp(string executablePath)
        {
            INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            netFwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Remove(executablePath);
        }

        /// <summary>
        /// Returns the first entry whose image path equals the given path under invariant-culture
        /// case-insensitive comparison, or null when none matches.
        /// </summary>
        private static INetFwAuthorizedApplication GetAppAuth_Internal(INetFwMgr netFwMgr, string executablePath)
        {
            foreach (INetFwAuthorizedApplication netFwAuthorizedApplication in netFwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications)
            {
                if (string.Equals(executablePath, netFwAuthorizedApplication.ProcessImageFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return netFwAuthorizedApplication;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans every rule and returns the first whose ApplicationName equals the path ignoring
        /// case; a rule with a null application name never matches a non-null path, and further
        /// rules for the same program are left as they are.
        /// </summary>
        private static INetFwRule GetRule_Internal(INetFwPolicy2 firewallPolicy, string executablePath)
        {
            foreach (INetFwRule netFwRule in firewallPolicy.Rules)
            {
                if (string.Equals(executablePath, netFwRule.ApplicationName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return netFwRule;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the block flag for the private and public profiles only; the domain profile keeps
        /// its current value.
        /// </summary>
        public static void SetBlockedAllIncomingConnection(bool isBlock)
        {
            INetFwPolicy2 netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            if (netFwPolicy == null)
            {
                return;
            }
            netFwPolicy[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE] = isBlock;
            netFwPolicy[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC] = isBlock;
        }
    }




    class Program
    {
        /// <summary>
        /// Adds an Allow or Deny rule that is inherited by the folder's files and subfolders; it is
        /// added alongside the existing rules rather than replacing them, and failures are logged
        /// and swallowed so Main continues.
        /// </summary>
        static void AddDirectorySecurity(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            try
            {
                var dInfo = new DirectoryInfo(FileName);

                var dSecurity = dInfo.GetAccessControl();

                dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, ControlType));

                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {
                Logger.Log.Error($"为目录{FileName}增加everyone权限失败，系统版本：" + Environment.OSVersion.Version.ToString() + "异常信息：" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs exe with arg in a hidden window and blocks until it exits, forwarding each stdout
        /// and stderr line to output when one is given.
        /// </summary>
        static void ExcuteProcess(string exe, string arg, DataReceivedEventHandler output)
        {
            try
            {
                using (Process pCopy = new Process())
                {
                    pCopy.StartInfo.FileName = exe;
                    pCopy.StartInfo.Arguments = arg;
                    pCopy.StartInfo.Verb = "runas";
                    pCopy.StartInfo.UseShellExecute = false;
                    pCopy.StartInfo.CreateNoWindow = true;
                    pCopy.StartInfo.RedirectStandardError = true;
                    pCopy.StartInfo.RedirectStandardOutput = true;
                    if (output != null)
                    {
                        pCopy.OutputDataReceived += output;
                        pCopy.ErrorDataReceived += output;
                    }
                    pCopy.Start();
                    // The asynchronous reads start after Start and before WaitForExit, so neither
                    // pipe fills and stalls the child while this thread waits.
                    pCopy.BeginOutputReadLine();
                    pCopy.BeginErrorReadLine();
                    pCopy.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failure to start, is logged and not rethrown.
                Logger.Log.Error(ex);
            }
        }

        static void Main(string[] args)
        {
            //给当前目录添加everyone权限
            if (args.Length == 0 && Environment.OSVersion.Version.Major >= 6)
            {
                // Only when launched without arguments on OS major version 6 or later is the
                // install folder itself opened to Everyone; the shared folders below are handled
                // either way.
                AddDirectorySecurity(AppDomain.CurrentDomain.BaseDirectory, "Everyone", FileSystemRights.FullControl, AccessControlType.Allow);
            }

            //授权微课通文件夹
            string defaultFolder = StringExtensions.CreateFolderIfNotExist(StringExtensions.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "微课通"));
            // The ACL change is attempted only when the folder exists after the create call.
            if (Directory.Exists(defaultFolder))
            {
                AddDirectorySecurity(defaultFolder, "Everyone", FileSystemRights.FullControl, AccessControlType.Allow);
            }

            //授权WhtyFiles目录
            string wfFolder = StringExtensions.CreateFolderIfNotExist(StringExtensions.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZalririoFiles"));
            if (Directory.Exists(wfFolder))
            {
                AddDirectorySecurity(wfFolder, "Everyone", FileSystemRights.FullControl, AccessControlType.Allow);
            }

            //授权HockeyApp目录
            string hockeyFolder = StringExtensions.CreateFolderIfNotExist(StringExtensions.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HockeyApp"));
            if (Directory.Exists(hockeyFolder))
            {
                AddDirectorySecurity(hockeyFolder, "Everyone", FileSystemRights.FullControl, AccessControlType.Allow);
            }

            // Keys are full paths, so assigning the same path twice would keep only the last name;
            // the three paths here are distinct.
            Dictionary<string, string> exeNameDic = new Dictionary<string, string>();

            // Paths are built from the folder of the running assembly, so the executables are
            // expected beside the setup program, one of them in an AirPlayer subfolder.
            string caxaPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "WelneVel.App.exe");
            exeNameDic[caxaPath] = "Wecouse.App";

            string rpcPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AirPlayer", "AirPlayer.exe");
            exeNameDic[rpcPath] = "Wecouse.MobileTerminal.Airplayer";

            string hapsvPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ICPlayer.exe");
            exeNameDic[hapsvPath] = "Wecouse.MobileTerminal.Icplayer";


            string extraMsg = string.Empty;
            // AddApps also returns true after a COMException, so this branch can log success; in
            // that case the text in extraMsg is not written to the log.
            if (FirewallHelper.AddApps(exeNameDic, ref extraMsg))
            {
                Logger.Log.Info("添加防火墙例外成功");
            }
            else
            {
                Logger.Log.Error("添加防火墙例外失败,异常信息:" + extraMsg);
            }
        }
    }
}
