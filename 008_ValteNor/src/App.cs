/*
 * Starts the WPF application by passing the command-line arguments to a Bootstrapper. Because of
 * the explicit shutdown mode, the process keeps running until Shutdown is called rather than
 * ending when windows close.
 */
namespace ValteNor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using ValteNor.Infrastructure;

    /// <summary>
    /// 应用程序类
    /// </summary>
    public partial class App : Application
    {
        #region 内部变量
        private Bootstrapper _bootstrapper;
        #endregion

        #region 应用程序入口函数
        /// <summary>
        /// 应用程序入口函数
        /// </summary>
        /// <param name="e">参数</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 设置执行方式,控件窗口不会显示出来
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // 创建Bootstrapper类的实例
            _bootstrapper = new Bootstrapper();
            // The bootstrapper is held in a field so it stays referenced while the application
            // runs. Run receives the raw startup arguments.
            _bootstrapper.Run(e.Args);
        }
        #endregion

        #region OnExit
        /// <summary>
        /// 退出操作
        /// </summary>
        /// <param name="e">退出参数</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Exit does nothing beyond the base handling. The bootstrapper gets no teardown call
            // here.
            base.OnExit(e);
        }
        #endregion        
    }
}
