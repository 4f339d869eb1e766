/*
 * Runs once per launch to detect a new install or an upgrade, bring the local databases and
 * settings to the shape this version expects, and record the current version. IsFirstLaunch reads
 * the stored version and calls InitializationHandel. That handler seeds missing databases and
 * patches old schemas. For pre-V3 data it also clears tiles, removes old databases, migrates
 * account data and resets settings. The appVersion field is shared between the two, so the handler
 * can choose its steps by the previous version.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Service;
using Microsoft.Phone.Data.Linq;
using Microsoft.Phone.Shell;

namespace ECalendarClassLibrary.Helper
{

    public class InitializeHelper
    {
        string appVersion = "";
        int versionFlag;

        public InitializeHelper()
        { }

        /// <summary>
        /// 数据初始化判断：
        /// 1. 首次安装或从旧版本升级
        /// 2. 从V3.2.0.0升级
        /// 0. 已是当前版本（无动作）
        /// 最后检查版本号并录入
        /// </summary>
        /// <returns></returns>
        public int IsFirstLaunch()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("AppVersion"))
            {
                appVersion = IsolatedStorageSettings.ApplicationSettings["AppVersion"].ToString();
                if (appVersion == null) appVersion = "";
                if (appVersion != "V3.2.1.0")
                {
                    if (appVersion == "V3.2.0.0")
                    {
                        versionFlag = 2;
                    }
                    else 
                    { 
                        versionFlag = 1; 
                    }
                    InitializationHandel();
                }
            }
            else 
            {
                versionFlag = 1; 
                InitializationHandel();
            }

            //版本有变化时写入当前版本号
            if (versionFlag > 0)
            {
                // This write comes after the handler because RemoveOldSettings there may empty
                // every setting, including this key; Save then also persists the settings that
                // InitAppSetting changed.
                IsolatedStorageSettings.ApplicationSettings["AppVersion"] = "V3.2.1.0";
                IsolatedStorageSettings.ApplicationSettings.Save();
            }

            return versionFlag;
        }

        //不同版本数据初始化、初始化开关和数据状态部分
        void InitializationHandel()
        {
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();
            ISHelper ish = new ISHelper();
            //本地日历数据库检查
            if (!userStore.FileExists(ConstBase.ETOUCH_DBNAME))
            {
                ish.MoveReferenceFile(ConstBase.ETOUCH_DBNAME);
            }

            //APPUSER数据库检查
            if (!userStore.FileExists(ConstBase.APPUSER_DBNAME))
            {
                ish.MoveReferenceFile(ConstBase.APPUSER_DBNAME);
            }
            else
            {
                //3.0、3.0.0两个版本Cache表没创建正确，这里重新创建并不做数据迁移
                if (appVersion == "V3.0.0.0" || appVersion == "V3.0.0")
                {
                    CreateAppCacheTable();
                }
            }


            //这里处理版本之间数据结构的变化
            if (!appVersion.StartsWith("V3"))
            {
                //清除仅存的两个备忘录TILE
                ClearShellTiles();
                //清除老版本数据库
                if (userStore.FileExists("ecalendar.db")) { userStore.DeleteFile("ecalendar.db"); }
                if (userStore.FileExists("etouch_ecalendar.db")) { userStore.DeleteFile("etouch_ecalendar.db"); }
                //数据转移保证账户信息正确
                if (userStore.FileExists(ConstBase.APPUSER_OLDDBNAME))
                {
                    DataMigrationService migration = new DataMigrationService();
                    // The old database is deleted only when BeginMigration returns true, and only
                    // after Destructor has run.
                    if (migration.BeginMigration()) 
                    {
                        migration.Destructor();
                        migration = null;
                        userStore.DeleteFile(ConstBase.APPUSER_OLDDBNAME);
                    }
                }
                InitAppSetting();
            }
            userStore.Dispose();
        }

        void InitAppSetting()
        {
            //首次安装新建db后加载相关配置
            if (IsolatedStorageSettings.ApplicationSettings.Contains(ConstBase.APPSETTINGKEY_CURRENTCITYKEY))
            {
                // The city is read before RemoveOldSettings wipes all settings, then stored again
                // as a string array of key and name.
                Model.OldModels.CityVO curCity = IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_CURRENTCITYKEY] as Model.OldModels.CityVO;
                //无论什么版本现将所有包括命名错误的老配置删除
                RemoveOldSettings();
                if (curCity != null)
                {
                    IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_CURRENTCITYKEY] = new string[] { curCity.cityKey, curCity.cityName };
                }
            }
            //平台机器码——渠道号转入方法中
            Tools.CreateDeviceNum();
            IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_GPSLOCATESWITCH] = "On";
            IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_FIRSTDAYOFWEEK] = default(DayOfWeek).ToString();
            IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_EXITCONFIRM] = "On";
        }
        private void RemoveOldSettings()
        {
            // Each pass removes the first remaining key, so Count drops by one until the store is
            // empty.
            while (IsolatedStorageSettings.ApplicationSettings.Count > 0)
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(IsolatedStorageSettings.ApplicationSettings.FirstOrDefault().Key);
            }
        }
        //清除除主TILE外的所有TILE
        void ClearShellTiles()
        {
            // The first active tile is the app's primary tile and is skipped. The rest are copied
            // to a list first, so the collection is not changed while it is being enumerated.
            List<ShellTile> list = ShellTile.ActiveTiles.Skip(1).ToList();
                foreach (ShellTile tile in list)
                {
                    tile.Delete();
                }
        }
        //更新 Table schema：创建AppCache表
        void CreateAppCacheTable()
        {
            // Any exception from the schema update is swallowed, so startup goes on whatever state
            // the table is in.
            try
            {
                var userContext = InstanceHelper.GetUserDataContext();
                var dbUpdater = userContext.CreateDatabaseSchemaUpdater();
                dbUpdater.AddTable<AppCache>();
                dbUpdater.Execute();
            }
            catch { }
        }
    }
}
