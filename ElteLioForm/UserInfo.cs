using System;

using BrideVo.Util;

namespace ElteLioForm
{
    /// <summary>
    /// Hold user data.
    /// </summary>
    public class UserInfo : IEquatable<UserInfo>
    {
        /// <summary>
        /// Gets AppID.
        /// </summary>
        public string AppID { get; protected set; }
        /// <summary>
        /// Gets UserID.
        /// </summary>
        public string UserID { get; protected set; }
        /// <summary>
        /// user info.
        /// </summary>
        /// <param name="strAppID"></param>
        /// <param name="strUserID"></param>
        public UserInfo(string strAppID, string strUserID)
        {
            // Upper-casing here makes Equals and GetHashCode ignore case. It uses the current
            // culture, and a null argument throws.
            AppID = strAppID.ToUpper();
            UserID = strUserID.ToUpper();
        }
        /// <summary>
        /// Compare with user info.
        /// </summary>
        /// <param name="obj">user info.</param>
        /// <returns>true if they are equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // Null or non-UserInfo arguments become null and compare unequal.
            return this.Equals(obj as UserInfo);
        }
        public override int GetHashCode()
        {
            // Must hash exactly the fields Equals compares.
            return Utils.GenerateHashCode(AppID, UserID);
        }
        /// <summary>
        /// Compare with user info.
        /// </summary>
        /// <param name="user_info">user info.</param>
        /// <returns>true if they are equal, otherwise false.</returns>
        public bool Equals(UserInfo user_info)
        {
            if (user_info == null)
            {
                return false;
            }
            // Compares the already upper-cased values, so "abc" and "ABC" match.
            return AppID.Equals(user_info.AppID) && UserID.Equals(user_info.UserID);
        }
        /// <summary>
        /// String this object.
        /// </summary>
        /// <returns>string.</returns>
        public override string ToString()
        {
            return string.Format("{0} {1}", AppID, UserID);
        }
    }
}
