/*
 * Answers access questions for a session tied to one seat type: whether the drive connection is
 * configured and authorized, who is logged in, and whether a user holds permissions. Configuration
 * checks read the supplied ConfigInfo and branch on the seat type, so only sender and receiver
 * seats can count as configured. Permission checks resolve an e-mail to a numeric user id through
 * the drive's login list, then ask the drive for permissions on that id. Both the ids and the
 * permission results go through the shared CacheObject. Calls that need the drive give false or 0
 * while communication is suspended.
 */
namespace Sage.PL.PWF.ApplicationLayer
{
    using Sage.PL.PWF.Defs;
    using Sage.PL.SDrive.Defs;
    using Sage.PL.SmfDrive;
    using System;
    using System.Linq;

    public class SecurityService : ISecurityService
    {
        /// <summary>
        /// Expiry passed to CacheObject.Set for each cached e-mail-to-id entry, five times the
        /// permission expiry.
        /// </summary>
        private const int userIdExpireDate = 900;
        /// <summary>
        /// Expiry for cached permission results, so a changed permission is picked up again after
        /// this period.
        /// </summary>
        private const int permissionsExpireDate = 180;
        private SmerfDrive drive;
        private ConfigInfo config;
        private bool connectedToSd;

        /// <summary>
        /// Set at construction; its numeric value is part of each permission cache key, so
        /// different seat types keep separate results for the same user.
        /// </summary>
        private SeatTypes seatTypeForSession;

        #region Helpers

        private SecurityService()
        {
            this.drive = null;
        }

        private string GetCacheKey(string userName = null)
        {
            // Falls back to the logged user when no name is given; e.g. user "abc" on a seat whose
            // enum value is 2 gives "abc-2-permissions".
            return $"{userName ?? this.GetUser()}-{(int)this.seatTypeForSession}-permissions";
        }

        private string GetUserIdCacheKey(string userEmail)
            => $"{(!string.IsNullOrEmpty(userEmail) ? userEmail.ToLower() : string.Empty)}-id";

        private int GetUserId(string email)
        {
            // With no e-mail or no usable drive connection, the id is 0 and the cache is neither
            // read nor written.
            if (!string.IsNullOrEmpty(email) && this.drive != null && !this.drive.CommunicationSuspended)
            {
                email = email.ToLower();
                var userIdFromCacheCandidate = CacheObject.Get(GetUserIdCacheKey(email));
                if (userIdFromCacheCandidate != null)
                {
                    return (int)userIdFromCacheCandidate;
                }
                else
                {
                    var dicAllPortalLogins = this.drive.GetAllLogins();
                    // An empty login list gets the current user's id paired with the requested
                    // e-mail, so a lone user still resolves; an id of 0 or below is not added.
                    if (dicAllPortalLogins != null && dicAllPortalLogins.Count == 0)
                    {
                        int currentId = this.drive.GetCurrentUserId();
                        if (currentId > 0)
                        {
                            dicAllPortalLogins.Add(currentId, email);
                        }
                    }

                    if (dicAllPortalLogins != null)
                    {
                        // Every login is cached, not only the requested one, so later lookups of
                        // other e-mails are served from cache.
                        foreach (var userRow in dicAllPortalLogins)
                        {
                            CacheObject.Set(userRow.Key, this.GetUserIdCacheKey(userRow.Value), SecurityService.userIdExpireDate);
                        }
                    }

                    // Compares each stored login exactly with the trimmed, lower-cased e-mail; no
                    // match or a null list gives 0.
                    return dicAllPortalLogins?.Where(x => x.Value.Equals(email.Trim())).Select(x => x.Key).FirstOrDefault() ?? 0;
                }
            }
            else
            {
                return 0;
            }
        }

        #endregion Helpers

        public SecurityService(SmerfDrive drive, ConfigInfo config, SeatTypes seatType)
            : this()
        {
            this.config = config;
            this.drive = drive;
            this.seatTypeForSession = seatType;

            // Keeps connectedToSd true while the drive reports a non-empty user name.
            drive.AuthorizationChanged += this.Drive_AuthorizationChanged;
        }

        private void Drive_AuthorizationChanged(string userName)
        {
            this.connectedToSd = !string.IsNullOrEmpty(userName);
        }

        public bool IsSdInitialised()
        {
            return this.drive.IsAuthorized;
        }

        /// <returns>Bool represeting if SD is configured.</returns>
        public bool IsSdConfigured()
        {
            // Requires the password as well as the user name.
            return this.IsSdConfigured(true);
        }

        /// <param name="checkPassword">param indtroducing checking of password.</param>
        /// <returns>Bool represeting if SD is configured.</returns>
        public bool IsSdConfigured(bool checkPassword)
        {
            // Sender and receiver seats are configured when their user name is set and, if
            // checkPassword is true, their password too; other seats, or a config without a
            // company, never are.
            if (this.config is object && this.config.SDriveConfig is object && this.config.SDriveConfig.Company is object)
            {
                switch (this.seatTypeForSession)
                {
                    case SeatTypes.None:
                    case SeatTypes.SiteConsole:
                        return false;

                    case SeatTypes.SmfSender:
                        return !string.IsNullOrEmpty(this.config.SDriveConfig.SmfSenderUser) && (!checkPassword || !string.IsNullOrEmpty(this.config.SDriveConfig.SmfSenderPassword));

                    case SeatTypes.SmfReceiver:
                        return !string.IsNullOrEmpty(this.config.SDriveConfig.SmfReceiverUser) && (!checkPassword || !string.IsNullOrEmpty(this.config.SDriveConfig.SmfReceiverPassword));

                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool IsPasswordEntered()
        {
            // Same guard as IsSdConfigured, but only the seat's password is checked.
            if (this.config is object && this.config.SDriveConfig is object && this.config.SDriveConfig.Company is object)
            {
                switch (this.seatTypeForSession)
                {
                    case SeatTypes.None:
                    case SeatTypes.SiteConsole:
                        return false;

                    case SeatTypes.SmfSender:
                        return !string.IsNullOrEmpty(this.config.SDriveConfig.SmfSenderPassword);

                    case SeatTypes.SmfReceiver:
                        return !string.IsNullOrEmpty(this.config.SDriveConfig.SmfReceiverPassword);

                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool CheckPermisions(bool useCache = false)
        {
            return CheckPermisions(useCache, null);
        }

        public bool CheckPermisions(bool useCache, string userEmail = null)
        {
            // A null or empty e-mail is replaced by the logged user from configuration.
            userEmail = string.IsNullOrEmpty(userEmail) ? this.config.SDriveConfig.LoggedUser : userEmail;

            // First check if communication is ok
            if (this.drive != null && !this.drive.CommunicationSuspended)
            {
                var cacheKey = this.GetCacheKey(userEmail?.ToLower());
                var tmpResultCandidate = CacheObject.Get(cacheKey);
                // The cache is read on each call but used only when useCache is true; otherwise
                // the drive is asked and the fresh result overwrites the cached one.
                if (useCache && tmpResultCandidate != null)
                {
                    return (bool)tmpResultCandidate;
                }

                // An e-mail that cannot be resolved reaches the drive as id 0.
                var tmpResult = this.drive.CheckPermissions(this.GetUserId(userEmail));
                CacheObject.Set(tmpResult, cacheKey, SecurityService.permissionsExpireDate);
                return tmpResult;
            }
            else
            {
                // A missing or suspended drive reports no permission, and this result is not
                // cached.
                return false;
            }
        }

        public string GetUser()
        {
            if (this.config is object && this.config.SDriveConfig is object)
            {
                // Lower-cased to match permission keys built from lower-cased e-mails.
                return this.config.SDriveConfig.LoggedUser.ToLower();
            }

            return null;
        }

        public string GetFirm()
        {
            if (this.config is object && this.config.SDriveConfig is object && this.config.SDriveConfig.Company is object)
            {
                return this.config.SDriveConfig.Company.CompanyName;
            }

            return null;
        }

        public bool IsLoggedIn()
        {
            return this.config is object && this.config.SDriveConfig is object && this.config.SDriveConfig.IsUserLogged;
        }

        public void Clear()
        {
            // Empties the whole shared cache, dropping cached ids and permission results alike, so
            // the next checks go back to the drive.
            CacheObject.ClearCache();
        }
    }
}
