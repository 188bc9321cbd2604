using System;
using System.Collections.Generic;
using BIT.GraphicElements;
using DORRENO.Revit.ClassificationManager.Common.Localization;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     The list of errors an action ran into, under a title: BIT's error list with the messages of the exceptions.
    /// </summary>
    public class Wnd_Errors : Dlg_ErrorList
    {
        public Wnd_Errors(string title, List<Exception> errors)
            : base(CreateVm(title, errors))
        {
            // The window title is always the short product name. The given title becomes the
            // description above the list.
            Title = CMResources.Application_Title_Short;
        }

        private static ErrorDialogVM CreateVm(string title, List<Exception> errors)
        {
            var vm = new ErrorDialogVM { Description = title };
            foreach (var error in errors)
            {
                // Only one level of inner exception is shown, appended after a space. Deeper
                // causes are dropped.
                vm.Errors.Add(error.InnerException == null ? error.Message : error.Message + " " + error.InnerException.Message);
            }
            return vm;
        }
    }
}
