/*
 * Builds the app-wide service provider once. It makes sure the data folder exists and points a
 * single SQLite client at BelviRen.db inside it. It registers the services and view model as
 * singletons and the window as transient, then stores the provider in the static Container for
 * later lookups.
 */
using BelviRen.CadService;
using BelviRen.Config;
using BelviRen.DBService;
using BelviRen.Ui.Services;
using BelviRen.Ui.ViewModels;
using BelviRen.Ui.Views;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System;
using System.IO;

namespace BelviRen.Ui
{
    /// <summary>
    /// 依赖注入容器，插件加载时创建一次
    /// </summary>
    public class ServiceContainer
    {
        /// <summary>
        /// 全局服务提供者
        /// </summary>
        public static IServiceProvider Container { get; private set; }

        public ServiceContainer()
        {
            // The folder must exist before SQLite can create the database file inside it.
            Directory.CreateDirectory(SystemConfig.AppData);
            var services = new ServiceCollection();
            // One client instance is shared by every singleton that asks for ISqlSugarClient;
            // IsAutoCloseConnection makes SqlSugar close the connection after each operation.
            services.AddSingleton<ISqlSugarClient>(new SqlSugarClient(new ConnectionConfig
            {
                ConnectionString = $"Data Source={Path.Combine(SystemConfig.AppData, "BelviRen.db")}",
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true
            }));
            services.AddSingleton<DbConfigService>();
            services.AddSingleton<DbDrawingService>();
            services.AddSingleton<CadOperation>();
            services.AddSingleton<ApiService>();
            services.AddSingleton<DrawingService>();
            services.AddSingleton<JobListViewModel>();
            // 关闭的窗口不能再显示，每次取用都新建
            services.AddTransient<MainView>();
            Container = services.BuildServiceProvider();
            // 先取一次配置服务，命令运行前缓存目录已设置好
            Container.GetService<DbConfigService>();
        }
    }
}
