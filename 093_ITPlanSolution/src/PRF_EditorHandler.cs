/*
 * Records the peripheral's Name and Version when the editor opens. On a confirmed exit, and only
 * if the base save raised no error, it renames the peripheral through PeripheralManager when an
 * existing instance changed either value.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using QuanoLix.Cryptography;
using Syncfusion.XlsIO;
using System;


namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRF_EditorHandler : ArtifactEditorHandler
	{
		String oldName = "";
		String oldVersion = "";
		public PRF_EditorHandler()
		{
		}
		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);
			try
			{
				oldName = Cntx.GetStrValue(aView.BaseReference, "Name");
				oldVersion = Cntx.GetStrValue(aView.BaseReference, "Version");
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes) return;
			base.OnExitView(aView, bRes);
			if (aView.ErrorState.IsError) return;
			try
			{
				// New instances are skipped, because the old values recorded on entry belong only
				// to an instance that already existed.
				if (!Cntx.IsInstanceNew(aView.BaseReference))
				{
					String name = Cntx.GetStrValue(aView.BaseReference, "Name");
					String version = Cntx.GetStrValue(aView.BaseReference, "Version");
					if (name != oldName || version != oldVersion)
					{
						PeripheralManager.ChangePeripheralName(Cntx, aView.BaseReference);
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
	}
}
