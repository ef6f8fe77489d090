/*
 * Sets up the application object. The constructor hooks a global exception handler, loads the
 * markup and builds a navigation frame that is not displayed until its first navigation completes.
 * InitializePhoneApplication creates the frame and subscribes to its Navigated and
 * NavigationFailed events. CompleteInitializePhoneApplication then makes the frame the root visual
 * and unsubscribes itself, so it runs once. The lifecycle handlers are empty, and both failure
 * handlers only break into an attached debugger.
 */
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Jiong
{
    public partial class App : Application
    {
        /// <summary>
        /// 提供对电话应用程序的根框架的轻松访问。
        /// </summary>
        /// <returns>电话应用程序的根框架。</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 全局处理未捕获的异常。 
            UnhandledException += Application_UnhandledException;

            // 标准 Silverlight 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();

            // Idle detection is changed only under a debugger; runs without one leave the idle
            // setting untouched.
            if (Debugger.IsAttached)
            {
                // 禁用应用程序空闲检测，防止调试时关闭屏幕。
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // 启动/退出事件处理程序
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }
        // 出现导航失败时运行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航失败时导致中断；请检查堆栈跟踪
                Debugger.Break();
            }
        }

        // 出现未处理异常时运行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set here, so outside a debugger the exception continues as
            // unhandled.
            if (Debugger.IsAttached)
            {
                // 出现未捕获的异常; 请检查堆栈跟踪
                Debugger.Break();
            }
        }

        #region 电话应用程序初始化

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        // 请勿向此方法中添加任何其他代码
        private void InitializePhoneApplication()
        {
            // The guard makes a second call do nothing, so the frame is never recreated and its
            // handlers are never subscribed twice.
            if (phoneApplicationInitialized)
                return;

            // 创建框架，但暂不将其设置为 RootVisual
            RootFrame = new PhoneApplicationFrame();

            // The frame becomes the root visual only through this one-shot handler, after the
            // first navigation completes.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航失败
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置根视觉对象以允许应用程序呈现
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 删除此处理程序，因为不再需要该处理程序
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}
