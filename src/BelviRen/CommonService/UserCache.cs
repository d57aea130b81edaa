/*
 * Keeps the logged-in user in memory and mirrors it as JSON in the config store through
 * DbConfigService. The user is loaded at construction, rewritten on each SetCurrentUser and
 * deleted on Logout, after which OnLogoutEventHandler subscribers are notified.
 */
using BelviRen.DBService;
using BelviRen.Model.ApiModdel;
using Newtonsoft.Json;
using System;

namespace BelviRen.CommonService
{
    public class UserCache
    {
        private User _currentUser;

        private readonly DbConfigService dbConfigService;

        public UserCache(DbConfigService dbConfigService)
        {
            this.dbConfigService = dbConfigService;
            // Restores a user saved by an earlier run; null when none is stored or the JSON cannot
            // be parsed.
            this._currentUser = Read();
        }

        public event Action OnLogoutEventHandler;

        /// <summary>
        /// 注销清理数据
        /// </summary>
        public void Logout()
        {
            this._currentUser = null;
            dbConfigService.DeleteUserInfo();
            // Raised last, so handlers already see GetCurrentUser return null and the stored row
            // gone.
            OnLogoutEventHandler?.Invoke();
        }

        public void SetCurrentUser(User user)
        {

            this._currentUser = user;
            // The in-memory user is set before saving, so it stays in effect even if Save fails,
            // since Save swallows every exception.
            Save();
        }

        public User GetCurrentUser()
        {
            return this._currentUser;
        }

        /// <summary>
        /// 读取用户缓存信息
        /// </summary>
        public User Read()
        {
            string json = dbConfigService.GetUserInfo();
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                return JsonConvert.DeserializeObject<User>(json);

            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// 持久化缓存
        /// </summary>
        private void Save()
        {
            try
            {
                string json = JsonConvert.SerializeObject(_currentUser);
                dbConfigService.SaveUserInfo(json);
            }
            catch (Exception)
            {

            }
        }
    }
}
