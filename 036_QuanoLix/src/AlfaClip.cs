/*
 * Wraps a copy of a GDI+ Region as an SVG-style clip path with its own id, and renders it three
 * ways: straight to an XmlTextWriter, as an AlfaSvgElement tree, or as a JSON object with the same
 * clipPath/rect layout. Each rendering asks the region for its scan rectangles under an identity
 * matrix and emits one rect per scan, so the clip is stored as a union of axis-aligned rectangles.
 * The clip owns its Region copy and frees it on Dispose. AlfaClipArray is an ArrayList with a
 * typed indexer for holding these clips.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace QuanoLix
{
	public class AlfaClip : IDisposable
	{
        /// <summary>
        /// Shared by all instances and bumped with Interlocked, so ids stay distinct even when
        /// clips are created on several threads; the first clip gets "clip1", the next "clip2".
        /// </summary>
        private static int counter = 0;
		internal Region clip;
		internal string id;

		/// <summary>
		/// en-US formatting writes coordinates with a period as the decimal separator, e.g. 12.5,
		/// whatever the current thread culture is.
		/// </summary>
		private CultureInfo ci = new CultureInfo("en-US");
		internal AlfaClip(Region aClip)
		{
			id = "clip" + Interlocked.Increment(ref counter);
			// The region is cloned so the caller may dispose or change its own Region without
			// affecting this clip; Dispose frees only this copy.
			clip = aClip.Clone();
		}
		internal AlfaClip Clone()
		{
			// The constructor clones the region again, so the new clip owns a separate Region and
			// gets a fresh id rather than sharing this one.
			return new AlfaClip(clip);
		}
        public Region ClipRegion
        { get {return clip;} }

        /// <summary>
        /// Builds a node object with tagName, attributes as [name, value] pairs, and children; each
        /// scan rectangle becomes a rect child whose coordinates are strings, matching the elements
        /// WriteToXml writes.
        /// </summary>
        internal Newtonsoft.Json.Linq.JObject ToJson()
        {
            Newtonsoft.Json.Linq.JObject jClipPath = new Newtonsoft.Json.Linq.JObject();
            jClipPath.Add("tagName", new Newtonsoft.Json.Linq.JValue("clipPath"));
            jClipPath.Add("attributes", new Newtonsoft.Json.Linq.JArray() { new Newtonsoft.Json.Linq.JArray() { new Newtonsoft.Json.Linq.JValue("id"), new Newtonsoft.Json.Linq.JValue(id) } });
            Newtonsoft.Json.Linq.JArray jarrChildren = new Newtonsoft.Json.Linq.JArray();
            jClipPath.Add("children", jarrChildren);

            using (Matrix m = new Matrix())
            {
                foreach (RectangleF rect in clip.GetRegionScans(m))
                {
                    Newtonsoft.Json.Linq.JObject jRect = new Newtonsoft.Json.Linq.JObject();
                    jRect.Add("tagName", new Newtonsoft.Json.Linq.JValue("rect"));
                    jRect.Add("attributes", new Newtonsoft.Json.Linq.JArray()
                        {
                          new Newtonsoft.Json.Linq.JArray() { new Newtonsoft.Json.Linq.JValue("x"), rect.X.ToString(ci) },
                          new Newtonsoft.Json.Linq.JArray() { new Newtonsoft.Json.Linq.JValue("y"), rect.Y.ToString(ci) },
                          new Newtonsoft.Json.Linq.JArray() { new Newtonsoft.Json.Linq.JValue("width"), rect.Width.ToString(ci) },
                          new Newtonsoft.Json.Linq.JArray() { new Newtonsoft.Json.Linq.JValue("height"), rect.Height.ToString(ci) }
                        });
                    jarrChildren.Add(jRect);
                }

                return jClipPath;
            }
        }

        internal void WriteToXml(XmlTextWriter aWriter)
        {
			// A clip without a region writes nothing, so no empty clipPath element appears.
			if (clip == null) return;
			using(Matrix m = new Matrix())
			{
				// The identity matrix leaves the scans in the region's own coordinates.
				RectangleF[] rects = clip.GetRegionScans(m);
				aWriter.WriteStartElement("clipPath");
				aWriter.WriteAttributeString("id",id);
				for (int i=0; i<rects.Length; i++)
				{
					RectangleF rect = rects[i];
					aWriter.WriteStartElement("rect");
					aWriter.WriteAttributeString("x",rect.X.ToString(ci));
					aWriter.WriteAttributeString("y",rect.Y.ToString(ci));
					aWriter.WriteAttributeString("width",rect.Width.ToString(ci));
					aWriter.WriteAttributeString("height",rect.Height.ToString(ci));
					aWriter.WriteEndElement();
				}
				aWriter.WriteEndElement();
			}
        }
        /// <summary>
        /// Gives the same clipPath/rect structure as WriteToXml, formatted with InvariantCulture,
        /// and builds a new element tree on every read.
        /// </summary>
        public AlfaSvgElement AsSvgElement
        {
            get
            {
                AlfaSvgElement element = new AlfaSvgElement("clipPath");
                element.AddAttribute("id", id);
                using (Matrix m = new Matrix())
                {
                    RectangleF[] rects = clip.GetRegionScans(m);
                    for (int i = 0; i < rects.Length; i++)
                    {
                        RectangleF rect = rects[i];
                        AlfaNameValueCollection attrs = element.CreateChild("rect").Attributes;
                        attrs["x"] = rect.X.ToString(CultureInfo.InvariantCulture);
                        attrs["y"] = rect.Y.ToString(CultureInfo.InvariantCulture);
                        attrs["width"] = rect.Width.ToString(CultureInfo.InvariantCulture);
                        attrs["height"] = rect.Height.ToString(CultureInfo.InvariantCulture);
                    }
                }
                return element;
            }
        }

        /// <summary>
        /// Unlike the clip renderings, scan values here are numbers, not strings, and each object
        /// carries both edges and size; a 10×5 scan at (2,3) gives Left 2, Top 3, Right 12, Bottom
        /// 8, Width 10, Height 5.
        /// </summary>
        public static string GetRegionJSON(Region aRegion)
        {
            using (Matrix m = new Matrix())
            {
                Newtonsoft.Json.Linq.JArray jScans = new Newtonsoft.Json.Linq.JArray(
                from s in aRegion.GetRegionScans(m)
                select new Newtonsoft.Json.Linq.JObject() 
                { 
                    { "Left", s.Left }, 
                    { "Top", s.Top }, 
                    { "Right", s.Right }, 
                    { "Bottom", s.Bottom }, 
                    { "Width", s.Width }, 
                    { "Height", s.Height } 
                });
                
                return Newtonsoft.Json.JsonConvert.SerializeObject(jScans, Newtonsoft.Json.Formatting.Indented);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls harmless; the region is released only on the first call
        /// that comes through Dispose().
        /// </summary>
        private bool _disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (clip != null) clip.Dispose();
                }

                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

	public class AlfaClipArray : ArrayList
	{
		internal AlfaClipArray(){}
		public AlfaClip this[int index]
		{
			// The cast throws InvalidCastException if a stored item is not an AlfaClip, since the
			// base ArrayList accepts any object.
			get{return (AlfaClip)(((ArrayList)(this))[index]);}
			set{((ArrayList)(this))[index] = value;}
		}
	}
}
