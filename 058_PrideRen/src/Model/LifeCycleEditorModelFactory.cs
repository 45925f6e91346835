/*
 * Builds the client model of a life cycle editor. It first sets the reading direction and the
 * short date pattern from the current cultures. Then, when the control's user data is an
 * ObjectPhaseContainer, it copies the view port, the active phase and one phase model per
 * container phase, in container order. CreatePhase gives each phase its position and a set of
 * element ids derived from the control model id.
 */
using AlfaCore;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace PrideRen.Model
{
    internal class LifeCycleEditorModelFactory : AlfaControlModelFactoryBase
    {
        public LifeCycleEditorModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// Builds the timeline from the ObjectPhaseContainer held in the control's UserData (inferred from
        /// ClientControlValuesExtractor.PutLifecycleEditorData, which writes the client's phases back to it by position).
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new LifeCycleEditorModel();
            SetBaseControlProps(model, aControl);
            model.Phases = new List<ObjectPhaseModel>();
            // The reading direction comes from the UI culture, while the date pattern comes from
            // the formatting culture, and the two can differ.
            model.IsRtl = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
            model.DateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            // Any other user data, including null, leaves the model with an empty phase list and
            // no active phase.
            if (aControl.UserData is ObjectPhaseContainer container)
            {
                model.ViewPortStart = container.ViewPortStart;
                model.ViewPortEnd = container.ViewPortEnd;
                model.KeepPhaseDuration = container.KeepPhaseDuration;
                // Only a non-empty container caption replaces the caption; otherwise the caption
                // stays as it was after SetBaseControlProps.
                if (!string.IsNullOrEmpty(container.Caption))
                {
                    model.Caption = container.Caption;
                }
                // The active phase gets position -1, which CreatePhase turns into the id suffix
                // "ap". List phases get their index instead, so index 2 of control "lc" gives
                // "lc_ph2".
                model.ActivePhase = CreatePhase(model, container.ActivePhase, -1);
                for (int i = 0; i < container.Phases.Count; i++)
                {
                    model.Phases.Add(CreatePhase(model, container.Phases[i], i));
                }
            }
            return model;
        }

        private static ObjectPhaseModel CreatePhase(LifeCycleEditorModel aModel, ObjectPhase aPhase, int aPosition)
        {
            // The active period uses the suffix "ap", the phases their position.
            string phaseId = aModel.Id + "_ph" + (aPosition < 0 ? "ap" : aPosition.ToString(CultureInfo.InvariantCulture));
            // The translated name is used when it is present. Active and Serverinactive both come
            // from IsActive, so here they are always opposite. The four sub-element ids extend the
            // phase id; for example, "lc_ph2" gives "lc_ph2_start_date".
            return new ObjectPhaseModel
            {
                Name = string.IsNullOrEmpty(aPhase.NameTr) ? aPhase.Name : aPhase.NameTr,
                Hint = aPhase.Hint,
                Reference = aPhase.Reference.ToString(),
                Start = aPhase.Start,
                End = aPhase.End,
                Active = aPhase.IsActive,
                Serverinactive = !aPhase.IsActive,
                Color = ColorTranslator.ToHtml(aPhase.Color),
                Deflength = aPhase.DefaultLength,
                Position = aPosition,
                PhaseID = phaseId,
                ActiveCheckBoxID = phaseId + "_activechk",
                StartDatePickerID = phaseId + "_start_date",
                EndDatePickerID = phaseId + "_end_date",
                DurationID = phaseId + "_duration",
            };
        }
    }
}
