/*
 * Builds a query-string style description of the client from the signed-in user held by
 * UserService.Instance, combined with a fixed ip. Each property reads the current user again on
 * every access, and ToString joins the values in ip, pcName, userId, schoolId, schName order. When
 * reading the user fails, every field yields an empty string except userId, whose failure
 * propagates.
 */
using WelneVel.App.Modules.User;
using System;

namespace WelneVel.App.Tools.Controls.Resource
{
    public class SubjectNetRes
    {
        public string ip
        {
            get
            {
                // Always the loopback text; no network interface is queried.
                return "127.0.0.1";
            }
        }
        public string pcName
        {
            get
            {
                try
                {
                    var user = UserService.Instance.CurrentUser;
                    // Joins the province with the city, or with the area when the city is null or
                    // empty: province "P", empty city and area "A" give "PA". Any exception, such
                    // as a missing current user, yields an empty string.
                    return string.IsNullOrEmpty(user.Cityname) ? user.Provicename + user.Areaname : user.Provicename +
                                                                                                    user.Cityname;
                }
                catch
                {
                    return "";
                }
            }
        }
        public string userId
        {
            get
            {
                
                try
                {
                  return UserService.Instance.CurrentUser.UserId;
                }
                catch
                {
                    // Any failure is rethrown as a new plain Exception, so ToString throws as well
                    // when no usable current user exists.
                    throw new Exception();
                }
               
            }
        }
        public string schName
        {
            get
            {
                try
                {
                   return UserService.Instance.CurrentUser.Organame;
                }
                catch
                {
                    return "";
                }
                
              
            }
        }
        public string schoolId
        {
            get
            {
                try
                {
                    return UserService.Instance.CurrentUser.Orgaid;
                }
                catch
                {
                    return "";
                }
            }
        }

        public override string ToString()
        {
            // Arguments are evaluated left to right, so userId is read third and its exception
            // escapes from here; the values are inserted as they are.
            return String.Format("ip={0}&pcName={1}&userId={2}&schoolId={3}&schName={4}", ip, pcName, userId, schoolId,
                schName);
        }
    }
}
