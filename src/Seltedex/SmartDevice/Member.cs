/*
 * Holds a member's name, password and SECURERANK level, and raises a queued PropertyChanged event
 * through the NotifyPropertyChanged base whenever one of those three properties is assigned.
 * NewPassword and LoginTime are plain auto-properties that raise no event.
 */
using System;

namespace Seltedex.SmartDevice
{
    public class Member : NotifyPropertyChanged
    {
        private string MemberNameValue;
        private string PasswordValue;
        private SECURERANK MemberLevelValue;
        public string MemberName
        {
            get
            {
                return this.MemberNameValue;
            }
            set
            {
                this.MemberNameValue = value;
                // Passing true queues the event on the thread pool, so handlers may run after the
                // setter has returned and on a thread other than the caller's.
                this.NotifyPropertyChang("MemberName", true);
            }
        }

        public string Password
        {
            get
            {
                return this.PasswordValue;
            }
            set
            {
                this.PasswordValue = value;
                this.NotifyPropertyChang("Password", true);
            }
        }

        public string NewPassword { get; set; }

        public SECURERANK MemberLevel
        {
            get
            {
                return this.MemberLevelValue;
            }
            set
            {
                this.MemberLevelValue = value;
                this.NotifyPropertyChang("MemberLevel", true);
            }
        }
        public DateTime LoginTime { get; set; }

        /// <summary>
        /// Starts with empty strings rather than null and with SECURERANK.用户级 as the default level.
        /// </summary>
        public Member()
        {
            this.MemberNameValue = string.Empty;
            this.PasswordValue = string.Empty;
            this.MemberLevelValue = SECURERANK.用户级;
        }

        /// <summary>
        /// Chains to the default constructor, then writes the backing fields directly, so building
        /// a member raises no PropertyChanged events.
        /// </summary>
        public Member(string name, string pwd, SECURERANK level):this()
        {
            this.MemberNameValue = name;
            this.PasswordValue = pwd;
            this.MemberLevelValue = level;
        }
    }
}
