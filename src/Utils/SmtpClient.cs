/*
 * Sends e-mail through named SMTP profiles that are read once from configuration under the "SMTP"
 * key. SendMail fetches a profile with GetProfile and builds an SMTP client from its connection
 * fields. It then turns the profile's recipient, CC and BCC strings into an SMTPMail and lets an
 * optional callback adjust both the client and the message before sending. The profiles live in
 * one static dictionary shared by all calls. Any change SendMail or GetProfile makes to a profile
 * stays there for later sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace DNA.Utils
{
    public class SMTP : SmtpClient
    {
        /// <summary>
        /// Credentials are chosen in this order. Username, Password and Domain together give a
        /// domain credential. A Username alone gives a plain credential, even if Password is null.
        /// Otherwise the process's default credentials are used.
        /// </summary>
        public SMTP(string Server, string Username = null, string Password = null, string Domain = null, int Port = 25, Boolean EnableSsl = true) : base(Server)
        {
            if ((Domain != null) && (Password != null) && (Username != null))
            {
                UseDefaultCredentials = false;
                this.Credentials = new NetworkCredential(Username, Password, Domain);
            }
            else if ((Username != null))
            {
                UseDefaultCredentials = false;
                this.Credentials = new NetworkCredential(Username, Password);
            }
            else
            {
                UseDefaultCredentials = true;
            }

            this.DeliveryMethod = SmtpDeliveryMethod.Network;
            this.EnableSsl = EnableSsl;
            this.Port = Port;
        }

        public static void SendMail(string Body, string Profile = "DEFAULT", Action<SMTP, SMTPMail> PreSendAction = null)
        {
            var SMTPSettings = GetProfile(Profile);
            using (var e = new SMTP(SMTPSettings.Server, SMTPSettings.Username, SMTPSettings.Password, SMTPSettings.Domain, SMTPSettings.Port, SMTPSettings.EnableSsl))
            {
                // This fallback writes into the cached profile, so it also holds for later sends.
                if (SMTPSettings.From == null) SMTPSettings.From = SMTPSettings.Username;

                string to = SMTPSettings.Recipients;
                List<string> Recipients = new List<string>();
                // Without a ';', the whole Recipients string becomes the single To value. With
                // one, the first entry is To and the full list goes to SMTPMail. For example,
                // "a@x;b@x" gives To a@x and the list [a@x, b@x], and SMTPMail then sets To to
                // both.
                if (SMTPSettings.Recipients != null && SMTPSettings.Recipients.Contains(';'))
                {
                    Recipients = SMTPSettings.Recipients.Split(';').ToList();
                    if (Recipients.Count > 0)
                        to = Recipients.First();
                }

                SMTPMail mail = new SMTPMail(SMTPSettings.From, to, SMTPSettings.Subject, Body, SMTPSettings.CC, SMTPSettings.BCC, Recipients);

                // The override applies only when a display name is set, and FromAddressOverride is
                // then used as the address.
                if (SMTPSettings.FromDisplayNameOverride != null)
                    mail.SetFrom(SMTPSettings.FromAddressOverride, SMTPSettings.FromDisplayNameOverride);

                // The callback runs just before sending, so it can change anything set above,
                // including the client's server and port.
                if (PreSendAction != null)
                    PreSendAction(e, mail);

                e.Send(mail);
            }
        }

        /// <summary>
        /// Every exception from SendMail is caught and returned through exception, including
        /// configuration, profile and send failures.
        /// </summary>
        public static Boolean TrySendMail(string Body, out Exception exception, string Profile = "DEFAULT", Action<SMTP, SMTPMail> PreSendAction = null)
        {
            exception = null;
            try
            {
                SendMail(Body, Profile, PreSendAction);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }


        /// <summary>
        /// This backing field is public, so assigning it directly replaces the cached profiles or
        /// skips the configuration read.
        /// </summary>
        public static Dictionary<string, SMTPSettings> _mSettings = null;
        public static Dictionary<string, SMTPSettings> mSettings
        {
            get
            {
                // Configuration is read on first access only. A failed read leaves an empty
                // dictionary, and no later retry happens.
                if (_mSettings == null)
                    try
                    {
                        _mSettings = Settings.GetConfigValue<Dictionary<string, SMTPSettings>>("SMTP");
                    }
                    catch (Exception)
                    {
                        _mSettings = new Dictionary<string, SMTPSettings>();
                    }

                return _mSettings;
            }
        }

        /// <summary>
        /// An unknown name gets a new default SMTPSettings added to the shared dictionary. For
        /// "DEFAULT" only, when no display name is set and Username contains '@' and '.', the
        /// display name is taken from ServiceHelper.Default.DisplayName and the address from
        /// Username. A failure there is ignored. A successful write stays in the profile, so later
        /// calls skip this step.
        /// </summary>
        public static SMTPSettings GetProfile(string name)
        {
            if (!mSettings.ContainsKey(name))
                mSettings.Add(name, new SMTPSettings());

            if (name == "DEFAULT"
                && mSettings[name].FromDisplayNameOverride == null
                && mSettings[name].Username != null && mSettings[name].Username.Contains('@') && mSettings[name].Username.Contains('.'))
            {
                try
                {
                    mSettings[name].FromDisplayNameOverride = ServiceHelper.Default.DisplayName;
                    mSettings[name].FromAddressOverride = mSettings[name].Username;
                }
                catch (Exception)
                {
                }
            }

            return mSettings[name];
        }

    }

    /// <summary>
    /// Field bag filled from configuration. Its defaults are port 25, SSL off and an empty subject.
    /// </summary>
    public class SMTPSettings
    {
        public string Server = null;
        public string Username = null;
        public string Password = null;
        public string Domain = null;
        public int Port = 25;
        public Boolean EnableSsl = false;

        public string From;
        public string FromAddressOverride;
        public string FromDisplayNameOverride;

        /// <summary>
        /// Recipients, CC and BCC are ';'-separated address lists.
        /// </summary>
        public string Recipients = null;
        public string CC = null;
        public string BCC = null;
        public string Subject = "";
    }

    public class SMTPMail : MailMessage
    {
        /// <summary>
        /// To comes from the base constructor unless RecipientList has more than one entry. In that
        /// case it is replaced by the list's non-empty entries. CC and BCC are split on ';' with
        /// empty parts skipped, so "a@x;;b@x" adds two addresses.
        /// </summary>
        public SMTPMail(string From, string To = "", string Subject = "", string Body = "", string CC = null, string BCC = null, List<string> RecipientList = null) : base(From, To, Subject, Body)
        {
            if (RecipientList != null && RecipientList.Count > 1)
            {
                this.To.Clear();
                foreach (string r in RecipientList)
                    if (!String.IsNullOrEmpty(r))
                        this.To.Add(r);
            }

            if (CC != null)
                foreach (string cc in CC.Split(';').Select(o => o))
                    if (!String.IsNullOrEmpty(cc))
                        this.CC.Add(cc);

            if (BCC != null)
                foreach (string bcc in BCC.Split(';').Select(o => o))
                    if (!String.IsNullOrEmpty(bcc))
                        Bcc.Add(bcc);


        }

        public void SetFrom(string Address, string DisplayName)
        {
            this.From = new MailAddress(Address, DisplayName);
        }
    }
}
