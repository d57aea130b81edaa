/*
 * Runs the command stored on a clicked ribbon button. The parameter must be a RibbonButton with a
 * non-null CommandParameter; its text plus a trailing space is sent to the active drawing as if
 * typed. Any other parameter is ignored.
 */
using Autodesk.AutoCAD.Internal;
using Autodesk.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace SetAutoCADLib.MenuManager.Convert
{
    public class RibbonCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            RibbonButton button = parameter as RibbonButton;
            if (button == null || button.CommandParameter == null)
                return;

       
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.SendStringToExecute(button.CommandParameter.ToString()+" ", true, false, true);

        }

    }
}
