/*
 * Holds a dictionary from page types to editor-model constructors and a private constructor for
 * the BCG page model. FromNew<T> returns null for every page type T.
 */
using System;
using System.Collections.Generic;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.Factories.Model.Admin
{
    public class PageEditorModelFactory
    {
        private Dictionary<Type, Func<PageEditorModelBase<IAppPage>>> _newSwitch;

        private PageEditorModelBase<BCGPage> NewBCG() => new AdminBCGPageModel();

        public PageEditorModelBase<T> FromNew<T>() where T: class, IAppPage
        {
            return null;
        }
    }
}
