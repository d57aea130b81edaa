/*
 * Window over the job list. The constructor binds the view model and wires Loaded to refresh the
 * tree and Closed to set IsClosed. Tree selection is copied into the view model.
 */
using BelviRen.Ui.Models;
using BelviRen.Ui.ViewModels;
using System;
using System.Windows;

namespace BelviRen.Ui.Views
{
    /// <summary>
    /// 作业列表面板
    /// </summary>
    public partial class MainView : Window
    {
        private readonly JobListViewModel viewModel;

        /// <summary>
        /// 窗口是否已关闭，关闭后需重新创建
        /// </summary>
        public bool IsClosed { get; private set; }

        public MainView(JobListViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
            Loaded += MainView_Loaded;
            Closed += (sender, e) => IsClosed = true;
        }

        private async void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // An async void handler, so exceptions are caught here; a failed refresh shows the
                // message and leaves the list as it was.
                await viewModel.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "作业列表加载失败");
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A value that is not a JobItem, or a cleared selection, sets null.
            viewModel.SelectedItem = e.NewValue as JobItem;
        }
    }
}
