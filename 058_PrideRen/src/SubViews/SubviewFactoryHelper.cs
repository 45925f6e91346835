/*
 * Serves the subview factories. It registers subviews with the current presentation application,
 * builds unique subview ids, and runs the fixed sequence of view initialisation, subview creation,
 * registration and captioning.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using System;

namespace PrideRen.SubViews
{
    internal class SubviewFactoryHelper
    {
        private readonly IUserPresentationApplicationAccessor _appAcessor;

        public SubviewFactoryHelper(IUserPresentationApplicationAccessor appAcessor)
        {
            _appAcessor = appAcessor;
        }

        public void RegisterSubview(SubView sv)
        {
            _appAcessor.PresentationApp.SubViews.RegisterSubView(sv);
        }

        public string CreateSubviewID(string masterObjectID, string suffix)
        {
            // Joins the parts with underscores, so "M1" and "edit" give "M1_<new guid>_edit". The
            // fresh AlfaGuid keeps repeated calls distinct.
            return string.Join('_', masterObjectID, AlfaGuid.New(), suffix);
        }

        public SubView InitializeViewAndCreateSubview(AlfaView view, Func<AlfaView, SubView> createSubview, string subViewCaption)
        {
            // The view is initialised without loading data and completed before the callback sees
            // it. The caption is set only after registration.
            view.InitWithoutGetData();
            view.CompleteInit();
            var sv = createSubview(view);
            RegisterSubview(sv);

            sv.Caption = subViewCaption;
            return sv;
        }
    }
}
