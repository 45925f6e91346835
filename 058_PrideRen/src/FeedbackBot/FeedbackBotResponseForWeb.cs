/*
 * A string-keyed dictionary of response values that also carries the feedback item given at
 * construction, which cannot be changed afterwards, and a settable array of new references.
 */
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using System.Text.Json;
using System.Web;

namespace PrideRen.FeedbackBot
{
    public class FeedbackBotResponseForWeb : Dictionary<string,object>
    {
        AlfaRefArray newReferences;
        FeedbackItemBase item;

        public FeedbackBotResponseForWeb(FeedbackItemBase item = null) 
        {
            this.item = item;
        }

        public FeedbackItemBase Item
        {
            get { return item; }
        }

        public AlfaRefArray NewReferences
        {
            get { return newReferences; }
            set { newReferences = value; }
        }
    }
}
