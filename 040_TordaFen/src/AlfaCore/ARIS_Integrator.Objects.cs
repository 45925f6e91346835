/*
 * Holds the tree read from an AML document. Groups contain models, object definitions and
 * subgroups; object definitions contain connection definitions; object occurrences carry a
 * position, a size and their outgoing connection occurrences. Each ReadXml consumes its own
 * element from a shared XmlReader, so a parent hands the reader to a child and resumes after that
 * child's end tag. After reading, separate passes walk the group tree and share one
 * ArisImportContext. GetClasses collects class and property shapes into ClassHash. CreateInstances
 * and CreateRelations fill InstHash with references to the created records, and CreateDiagrams
 * builds diagram content from each group's models. Relations look up both ends in InstHash, so the
 * instance pass must finish before the relation pass starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO.Compression;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for ArisObjOcc.
	/// </summary>
	public class ArisObjOcc:ArisObjectBase,IComparable<ArisObjOcc>
	{
        /// <summary>
        /// Stacking order from the Zorder attribute. CompareTo orders occurrences by it, so sorting
        /// a list puts lower values first. It stays 0 when the attribute is missing or is not an
        /// integer, because the parse failure is only logged.
        /// </summary>
        protected int zorder;
        /// <summary>
        /// Parsed the same way as zorder: an unparsable value is logged and the field keeps 0.
        /// </summary>
        protected int hints;
        protected int sequenceNumber;

        /// <summary>
        /// Null until a Position child element is read.
        /// </summary>
        protected ArisPosition position;
        protected ArisSize size;
        /// <summary>
        /// Id of the object definition that this occurrence shows, taken untrimmed from
        /// ObjDef.IdRef.
        /// </summary>
        protected string   objDef="";
        protected string   shadow="";
        /// <summary>
        /// Connection occurrences that start at this occurrence. Each one gets FromNode set to this
        /// occurrence's id as it is read.
        /// </summary>
        protected List<ArisCxnOcc> outputs = new List<ArisCxnOcc>();

		
        public ArisObjOcc():base()
        {
        }

        public string ObjDefId
        {
            get
            {
                return this.objDef;
            }
            set
            {
                this.objDef=value;
            }
        }

        public int ZOrder
        {
            get
            {
                return this.zorder;
            }
            set
            {
                this.zorder=value;
            }
        }

        public ArisPosition Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position=value;
            }
        }

        public ArisSize Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size=value;
            }
        }

        public List<ArisCxnOcc> Outputs
        {
            get
            {
                return this.outputs;
            }
        }

        /// <summary>
        /// Orders by zorder alone, and any occurrence ranks after null. For example, zorder 3
        /// compared with 7 gives a negative result.
        /// </summary>
        public int CompareTo(ArisObjOcc anObj)
        {
            if (anObj==null) return 1;
            return this.zorder.CompareTo(anObj.zorder);
        }

        /// <summary>
        /// Reads the attributes first, then the child elements up to the element's own end tag.
        /// Nested ReadXml calls consume their whole child element, so the first EndElement this
        /// loop sees closes this ObjOcc.
        /// </summary>
        public override void ReadXml(XmlReader rd)
        {
            for (int i=0; i<rd.AttributeCount; i++)
            {
                rd.MoveToAttribute(i);
                switch(rd.Name)
                {
                    case "ObjOcc.ID": this.arisId=rd.Value.Trim(); break;
                    case "ObjDef.IdRef": this.objDef=rd.Value; break;
                    case "SymbolNum": this.symbolNum=rd.Value.Trim(); break;
                    case "Shadow": this.shadow=rd.Value.Trim(); break;
                    // An unparsable Zorder is logged at debug level, and reading continues with
                    // the previous value.
                    case "Zorder":
                        try
                        {
                            this.zorder=Int32.Parse(rd.Value);
                        }
                        catch(Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application,ex.Message,ex);
                        }
                        break;

                    case "Hints":
                        try
                        {
                            this.hints=Int32.Parse(rd.Value);
                        }
                        catch(Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application,ex.Message,ex);
                        }
                        break;
                    case "SequenceNumber":
                        try
                        {
                            this.sequenceNumber=Int32.Parse(rd.Value);
                        }
                        catch(Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application,ex.Message,ex);
                        }
                        break;
                }					
            }

            // Moves back from the last attribute to the element so that IsEmptyElement reflects
            // the ObjOcc tag itself. A self-closing tag has no children, and without this check
            // the loop would read on into the sibling elements.
            rd.MoveToElement();
            if(rd.IsEmptyElement) return;

            while (rd.Read())
            {
                switch(rd.NodeType)
                {
                    case XmlNodeType.Element:
                        switch(rd.Name)
                        {
                            case "Position":
                                this.position=new ArisPosition();
                                this.position.ReadXml(rd);
                                break;

                            case "Size":
                                this.size=new ArisSize();
                                this.size.ReadXml(rd);
                                break;

                            // FromNode can be set from arisId here because all attributes,
                            // including ObjOcc.ID, were read before any child element.
                            case "CxnOcc":
                                ArisCxnOcc occ=new ArisCxnOcc();
                                occ.ReadXml(rd);
                                this.outputs.Add(occ);
                                occ.FromNode=this.arisId;
                                break;

                            // Unknown children go to the shared handler. It records the GUID,
                            // nested definitions and attributes, and skips anything else whole.
                            default: ReadArisElement(rd); break;
                        }
                        break;

                    case XmlNodeType.EndElement: return;
                }
            }
        }

        /// <summary>
        /// Writes this occurrence indented by eight spaces per level, then each outgoing connection
        /// one level deeper. At level 1 the lines start with 8 spaces; at level 2 they start with
        /// 16.
        /// </summary>
        public override void GetReport(StringBuilder sb, int aLevel)
        {
            string tab=new String(' ',aLevel*8);
            sb.AppendLine(tab+"Node:"+this.arisId);
            sb.AppendLine(tab+"ObjDef:"+this.objDef);
            sb.AppendLine(tab+"Position:"+this.position.X.ToString()+","+this.position.Y.ToString());
            sb.AppendLine(tab+"Size:"+this.size.W.ToString()+","+this.size.H.ToString());

            for (int i=0; i<this.outputs.Count; i++)
            {
                this.outputs[i].GetReport(sb,aLevel+1);
                sb.AppendLine();
            }
        }
    }

    /// <summary>
    /// Integer point read from Pos.X and Pos.Y. Connection occurrences also use it for their path
    /// points.
    /// </summary>
    public class ArisPosition
    {
        private int x;
        private int y;

        public ArisPosition()
        {
        }

        public int X
        {
            get { return this.x; }
            set { this.x=value; }
        }

        public int Y
        {
            get { return this.y; }
            set { this.y=value; }
        }

        /// <summary>
        /// Missing or unparsable coordinates stay 0. Any child content is read past until an end
        /// tag is reached.
        /// </summary>
        public void ReadXml(XmlReader rd)
        {
            for (int i=0; i<rd.AttributeCount; i++)
            {
                rd.MoveToAttribute(i);
                switch(rd.Name)
                {
                    case "Pos.X": try{this.x=Int32.Parse(rd.Value);}
                                  catch(Exception ex){LogHelper.WriteDebug(LogSubjects.Application,ex.Message,ex);} break;
                    case "Pos.Y": try{this.y=Int32.Parse(rd.Value);}
                                  catch(Exception ex){LogHelper.WriteDebug(LogSubjects.Application,ex.Message,ex);} break;
                }
            }
            rd.MoveToElement();
            if (rd.IsEmptyElement) return;
            while (rd.Read())
            {
                if(rd.NodeType==XmlNodeType.EndElement) return;
            }
        }
    }

	/// <summary>
	/// Width and height read from Size.dX and Size.dY, with the same parse-or-log and skipping
	/// behaviour as ArisPosition.
	/// </summary>
	public class ArisSize
	{
		private int w;
		private int h;

		public ArisSize()
		{
		}

		public int W
		{
			get { return this.w; }
			set { this.w=value; }
		}

		public int H
		{
			get { return this.h; }
			set { this.h=value; }
		}

        public void ReadXml(XmlReader rd)
        {
            for (int i=0; i<rd.AttributeCount; i++)
            {
                rd.MoveToAttribute(i);
                switch(rd.Name)
                {
                    case "Size.dX": try{this.w=Int32.Parse(rd.Value);}
                                    catch(Exception ex){LogHelper.WriteDebug(LogSubjects.Application,ex.Message,ex);} break;
                    case "Size.dY": try{this.h=Int32.Parse(rd.Value);}
                                    catch(Exception ex){LogHelper.WriteDebug(LogSubjects.Application,ex.Message,ex);} break;
                }
            }
            rd.MoveToElement();
            if(rd.IsEmptyElement) return;
            while (rd.Read())
            {
                if(rd.NodeType==XmlNodeType.EndElement) return;
            }
        }
	}

    /// <summary>
    /// Summary description for ArisObjDef.
    /// </summary>
    public class ArisObjDef:ArisObjectBase
    {
        public ArisObjDef():base()
        {
        }

        /// <summary>
        /// Builds the class shape for this definition. There is one ArisClass per TypeNum in
        /// ClassHash, shared by every definition of that type, plus one ArisProperty per attribute
        /// name. A definition without a TypeNum contributes nothing, not even its nested
        /// definitions.
        /// </summary>
        public override void GetClasses(ArisImportContext impCntx)
        {
            if (String.IsNullOrEmpty(this.typeNum)) return;

            ArisClass cls=impCntx.ClassHash[this.typeNum] as ArisClass;
            if (cls==null)
            {
                cls=new ArisClass(this.typeNum);
                impCntx.ClassHash[this.typeNum]=cls;
            }

            if (this.attrs.Count>0)
            {
                IDictionaryEnumerator enmAtrrs=this.attrs.GetEnumerator();
                while (enmAtrrs.MoveNext())
                {
                    ArisAttribute attr=enmAtrrs.Value as ArisAttribute;
                    ArisProperty p=cls.Properties[attr.Name] as ArisProperty;
                    if (p==null)
                    {
                        p=new ArisProperty(attr.Name);
                        cls.Properties[p.Name]=p;
                    }
                    // Size tracks the longest value seen plus one. Values of length 5 and 12 for
                    // the same attribute leave Size at 13. An empty value still creates the
                    // property but leaves Size unchanged.
                    if (!String.IsNullOrEmpty(attr.Value))
                    {
                        p.Size=Math.Max(p.Size,attr.Value.Length+1);
                    }
                }
            }

            // Nested definitions are visited so that their types are collected too.
            if (this.objDefs.Count>0)
            {
                for (int i=0; i<this.objDefs.Count; i++)
                {
                    this.objDefs[i].GetClasses(impCntx);
                }
            }
        }
        
        /// <summary>
        /// Optional fields are written only when they are non-empty. Attributes come out in
        /// Hashtable order, which need not match document order.
        /// </summary>
        public override void GetReport(StringBuilder sb, int aLevel)
        {
            string tab=new String(' ',aLevel*8);
            sb.AppendLine();
            sb.AppendLine(tab+"ObjDef:"+this.arisId);
            if (!string.IsNullOrEmpty(this.arisGuid))
            {
                sb.AppendLine(tab+"GUID:"+this.arisGuid);
            }
            if (!string.IsNullOrEmpty(this.typeNum))
            {
                sb.AppendLine(tab+"TypeNum: "+this.typeNum);
            }
            if (!string.IsNullOrEmpty(this.symbolNum))
            {
                sb.AppendLine(tab+"SymbolNum: "+this.symbolNum);
            }
            if (this.attrs.Count>0)
            {
                IDictionaryEnumerator enmAtrrs=this.attrs.GetEnumerator();
                while (enmAtrrs.MoveNext())
                {
                    ArisAttribute attr=enmAtrrs.Value as ArisAttribute;
                    sb.AppendFormat("{0}{1}:{2}",tab,attr.Name,attr.Value);
                    sb.AppendLine();
                }
            }
            if (this.cxnDefs.Count>0)
            {
                sb.AppendLine();
                for (int i=0; i<this.cxnDefs.Count; i++)
                {
                    this.cxnDefs[i].GetReport(sb,aLevel+1);
                }
            }
        }

        /// <summary>
        /// Creates one record for this definition in the class named by TypeNum. Nothing happens
        /// when that class does not exist, or when InstHash already holds this id. The second case
        /// covers records preloaded from the database and definitions already created during this
        /// run.
        /// </summary>
        public void CreateInstance(AlfaModelSource aMS, AlfaReference aGroup, ArisImportContext impCntx)
        {
            string clsName=this.typeNum;
            AlfaClass cls=aMS.FindClassByName(clsName);
            if (cls==null) return;

            AlfaReference ptr=impCntx.InstHash[this.arisId] as AlfaReference;
            if (ptr!=null) return;

            AlfaInstance inst=aMS.CreateInstance(cls);
            inst.PutValue("ARIS_ID",this.arisId);
            inst.PutValue("ARIS_GUID",this.arisGuid);
            // Root-level definitions receive an empty group reference, so they get no ARIS_GROUP
            // value.
            if (!aGroup.IsEmpty)
            {
                inst.PutValue("ARIS_GROUP",aGroup);
            }
            inst.PutValue("ARIS_SHAPE",this.symbolNum);
            if (this.linkedModels is not null && this.linkedModels.Count>0)
            {
                // Linked model ids are stored as one space-separated string.
                inst.PutValue("ARIS_MODELS",this.linkedModels.ToString(" "));
            }
            IDictionaryEnumerator enmAtrrs=this.attrs.GetEnumerator();
            while (enmAtrrs.MoveNext())
            {
                ArisAttribute attr=enmAtrrs.Value as ArisAttribute;
                // Only attributes that have a matching property on the class are copied. Names
                // starting with a digit never get a property in CreateClasses, so their values are
                // dropped here.
                AlfaProperty p=cls.GetProperty(attr.Name);
                if (p!=null)
                {
                    inst.PutValue(p.Name,attr.Value);
                }
            }
            // Both hashes are keyed by the definition id. CreateRelations later looks up this
            // definition's own record here.
            impCntx.InstHash[this.arisId]=inst.Reference;
            impCntx.ObjDefHash[this.arisId]=this;
        }

        /// <summary>
        /// Creates one ARIS_CXN record per outgoing connection definition, linking this
        /// definition's record to the target's record. It must run after all instances exist,
        /// because both ends are looked up in InstHash.
        /// </summary>
        public void CreateRelations(AlfaModelSource aMS, ArisImportContext impCntx)
        {			
            if (this.cxnDefs.Count==0) return;

            string clsName="ARIS_CXN";
            AlfaClass cls=aMS.FindClassByName(clsName);
            if (cls==null) return;

            AlfaReference ptr=impCntx.InstHash[this.arisId] as AlfaReference;
            if (ptr==null || ptr.IsEmpty) return;

            for (int i=0; i<this.cxnDefs.Count; i++)
            {
                ArisCxnDef cxn=this.cxnDefs[i];
                // A connection already in InstHash, whether from the database or from an earlier
                // call, is not created again.
                if (impCntx.InstHash[cxn.ArisId]==null)
                {
                    AlfaReference ptr2=impCntx.InstHash[cxn.ToObjDefId] as AlfaReference;
                    // A target without a record, for example because its type had no class, is
                    // skipped, and that connection is not imported.
                    if (ptr2==null || ptr2.IsEmpty) continue;

                    AlfaInstance inst=aMS.CreateInstance(cls);
                    inst.PutValue("ARIS_ID",cxn.ArisId);
                    inst.PutValue("ARIS_GUID",cxn.ArisGuid);
                    inst.PutValue("ARIS_TYPE",cxn.TypeNum);
                    inst.PutValue("FROMREF",ptr);
                    inst.PutValue("TOREF",ptr2);
                    impCntx.InstHash[cxn.ArisId]=inst.Reference;
                }
            }
        }
    }

    public class ArisDatabase : ArisObjectBase
    {
        public ArisDatabase()
        {
        }
    }

    /// <summary>
    /// Summary description for ArisGroup.
    /// </summary>
    public class ArisGroup : ArisObjectBase
    {
        /// <summary>
        /// Subgroups and models read from nested Group and Model elements, kept in document order.
        /// </summary>
        private List<ArisGroup> groups=new List<ArisGroup>();
        private List<ArisModel> models=new List<ArisModel>();

        public ArisGroup():base()
        {
        }

        /// <summary>
        /// Only Group.ID is taken from the attributes; the other attribute mappings of the base
        /// ReadXml do not apply to groups.
        /// </summary>
        public override void ReadXml(XmlReader rd)
        {
            for (int i=0; i<rd.AttributeCount; i++)
            {
                rd.MoveToAttribute(i);
                if(rd.Name=="Group.ID") this.arisId=rd.Value.Trim();
            }
            rd.MoveToElement();
            if(rd.IsEmptyElement) return;

            while (rd.Read())
            {
                switch(rd.NodeType)
                {
                    case XmlNodeType.Element:
                        switch(rd.Name)
                        {
                            case "Group":
                                ArisGroup grp=new ArisGroup();
                                grp.ReadXml(rd);
                                this.groups.Add(grp);
                                break;

                            case "Model":
                                ArisModel mdl=new ArisModel();
                                mdl.ReadXml(rd);
                                this.models.Add(mdl);
                                // Each model keeps a back reference to the group that contains it.
                                mdl.Group=this;
                                break;

                            default:
                                ReadArisElement(rd);
                                break;
                        }
                        break;

                    case XmlNodeType.EndElement: return;
                }
            }
        }

        /// <summary>
        /// Registers the fixed ARIS_GROUP class with one property per group attribute. It then
        /// recurses into this group's object definitions and subgroups, so one call on a root group
        /// covers its whole subtree.
        /// </summary>
        public override void GetClasses(ArisImportContext impCntx)
        {
            ArisClass cls=impCntx.ClassHash["ARIS_GROUP"] as ArisClass;
            if (cls==null)
            {
                cls=new ArisClass("ARIS_GROUP");
                impCntx.ClassHash["ARIS_GROUP"]=cls;
            }

            if (this.attrs.Count>0)
            {
                IDictionaryEnumerator enmAtrrs=this.attrs.GetEnumerator();
                while (enmAtrrs.MoveNext())
                {
                    ArisAttribute attr=enmAtrrs.Value as ArisAttribute;
                    ArisProperty p=cls.Properties[attr.Name] as ArisProperty;
                    if (p==null)
                    {
                        p=new ArisProperty(attr.Name);
                        cls.Properties[p.Name]=p;
                    }
                    if (!String.IsNullOrEmpty(attr.Value))
                    {
                        p.Size=Math.Max(p.Size,attr.Value.Length+1);
                    }
                }
            }

            for (int i=0; i<this.objDefs.Count; i++)
            {
                this.objDefs[i].GetClasses(impCntx);
            }

            for (int i=0; i<this.groups.Count; i++)
            {
                this.groups[i].GetClasses(impCntx);
            }
        }
        
        public override void GetReport(StringBuilder sb, int aLevel)
        {
            string tab=new String(' ',aLevel*8);
            sb.AppendLine(tab+"Group:"+this.arisId);

            for (int i=0; i<this.models.Count; i++)
            {
                this.models[i].GetReport(sb,aLevel+1);
                sb.AppendLine();
            }

            for (int i=0; i<this.objDefs.Count; i++)
            {
                this.objDefs[i].GetReport(sb,aLevel+1);
                sb.AppendLine();
            }

            for (int i=0; i<this.groups.Count; i++)
            {
                this.groups[i].GetReport(sb,aLevel+1);
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Reuses a group record found in InstHash or creates a new one. That reference is then
        /// passed down as the parent group of every object definition and subgroup, so subgroup
        /// records point at their parent group through ARIS_GROUP.
        /// </summary>
        public void CreateInstances(AlfaModelSource aMS, AlfaReference aGroup, ArisImportContext impCntx)
        {
            AlfaReference ptr=impCntx.InstHash[this.arisId] as AlfaReference;
            if (ptr==null)
            {
                AlfaClass cls=aMS.FindClassByName("ARIS_GROUP");
                AlfaInstance inst=aMS.CreateInstance(cls);
                inst.PutValue("ARIS_ID",this.arisId);
                if (!aGroup.IsEmpty)
                {
                    inst.PutValue("ARIS_GROUP",aGroup);
                }
                IDictionaryEnumerator enmAtrrs=this.attrs.GetEnumerator();
                while (enmAtrrs.MoveNext())
                {
                    ArisAttribute attr=enmAtrrs.Value as ArisAttribute;
                    AlfaProperty p=cls.GetProperty(attr.Name);
                    if (p!=null)
                    {
                        inst.PutValue(p.Name,attr.Value);
                    }
                }
                impCntx.InstHash[this.arisId]=inst.Reference;
                ptr=inst.Reference;
            }

            for (int i=0; i<this.objDefs.Count; i++)
            {
                this.objDefs[i].CreateInstance(aMS,ptr,impCntx);
            }

            for (int i=0; i<this.groups.Count; i++)
            {
                this.groups[i].CreateInstances(aMS,ptr,impCntx);
            }
        }

        /// <summary>
        /// Walks the same tree as CreateInstances. Call it only after CreateInstances has finished
        /// for every root group, because a connection may point into another group.
        /// </summary>
        public void CreateRelations(AlfaModelSource aMS, ArisImportContext impCntx)
        {
            for (int i=0; i<this.objDefs.Count; i++)
            {
                this.objDefs[i].CreateRelations(aMS,impCntx);
            }

            for (int i=0; i<this.groups.Count; i++)
            {
                this.groups[i].CreateRelations(aMS,impCntx);
            }
        }

        /// <summary>
        /// Builds diagram content for every model in the subtree. Each model's Reference must
        /// already be set when this runs.
        /// </summary>
        public void CreateDiagrams(AlfaModelSource aMS, ArisImportContext impCntx)
        {
            for (int i=0; i<this.models.Count; i++)
            {
                this.models[i].CreateDiagram(aMS,impCntx);
            }

            for (int i=0; i<this.groups.Count; i++)
            {
                this.groups[i].CreateDiagrams(aMS,impCntx);
            }
        }

        /// <summary>
        /// Appends models depth-first: this group's models first, then each subgroup's models in
        /// order.
        /// </summary>
        public void GetAllModels(List<ArisModel> anArray)
        {
            for (int i=0; i<this.models.Count; i++)
            {
                anArray.Add(this.models[i]);
            }

            for (int i=0; i<this.groups.Count; i++)
            {
                this.groups[i].GetAllModels(anArray);
            }
        }
    }
}
