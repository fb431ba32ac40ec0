/*
 * Tracks student terminals by interactive id. TerminalInteractiveInfo is one terminal's id, type
 * and service flag, and TerminalInteractiveInfos keeps these in a dictionary keyed by that id.
 * Every read and write of the dictionary takes the same private lock, so calls from different
 * threads run one at a time. The stored objects themselves are handed out as-is and can be changed
 * outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat;

namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    public class TerminalInteractiveInfo
    {
        /// <summary>
        /// 交互Id
        /// </summary>
        public string InteractiveID { get; set; }
        /// <summary>
        /// 终端类型
        /// </summary>
        public StudentTerminalType TerminalTyppeOnline { get; set; }

        public bool InstalledService { get; set; }
        
    }

    public class TerminalInteractiveInfos
    {
        /// <summary>
        /// Null entries and blank ids are ignored. An existing id is overwritten, so the last Add
        /// for a duplicate id wins.
        /// </summary>
        public void Add(TerminalInteractiveInfo terminal)
        {
            if (terminal == null || string.IsNullOrWhiteSpace(terminal.InteractiveID))
            {
                return;
            }
            lock (rootInnerSynLock)
            {
                terminalsDic[terminal.InteractiveID] = terminal;
            }
        }

        public void Remove(string interactiveID)
        {
            if (string.IsNullOrWhiteSpace(interactiveID))
            {
                return;
            }

            lock (rootInnerSynLock)
            {
                if (terminalsDic.ContainsKey(interactiveID))
                {
                    terminalsDic.Remove(interactiveID);
                }
            }
        }

        public void Clear()
        {
            lock (rootInnerSynLock)
            {
                terminalsDic.Clear();
            }
        }

        /// <summary>
        /// Returns the stored object itself, or null when the id is absent. Unlike Add and Remove,
        /// a null id is passed to ContainsKey, which throws ArgumentNullException.
        /// </summary>
        public TerminalInteractiveInfo Get(string interactiveID)
        {
            lock (rootInnerSynLock)
            {
                if (terminalsDic.ContainsKey(interactiveID))
                {
                    return terminalsDic[interactiveID];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The callback runs under the lock and stops the loop by returning false. Keys are copied
        /// with ToList first, so the callback may Add or Remove the current entry on the same
        /// thread without invalidating the enumeration, because Monitor locks are reentrant.
        /// </summary>
        public void Foreach(Func<TerminalInteractiveInfo, bool> function)
        {
            if (function == null)
            {
                return;
            }

            lock (rootInnerSynLock)
            {
                foreach (var item in terminalsDic.Keys.ToList())
                {
                    var isContinue = function(terminalsDic[item]);
                    if (!isContinue)
                    {
                        break;
                    }
                }
            }
        }

        Dictionary<string, TerminalInteractiveInfo> terminalsDic = new Dictionary<string, TerminalInteractiveInfo>();

        object rootInnerSynLock = new object();
    }
}
