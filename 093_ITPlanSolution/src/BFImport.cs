/*
 * Turns XML business-function records into a tree of category and function nodes and saves that
 * tree as model instances. ReadXml streams each BusinessFunction element into a temporary BFItem
 * and passes it to AddItem. AddItem maps the category, subcategory and function names onto shared
 * nodes in items and links them through Parent. RescanAndSave creates all instances first and adds
 * the parent relations afterwards, because those relations need the parent's Instance. GetDataSet
 * lists the nodes as Category and Function rows.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;
using System.Collections;

namespace ITPlanSolution
{
	/// <summary>
	/// In items, a category node carries only Category and a function node only Function, while
	/// ReadXml's temporary records carry all three.
	/// </summary>
	public class BFItem
	{
		BFItem parent;
		AlfaInstance instance;

		string category = "";
		string subCategory = "";
		string function = "";
		public BFItem()
		{}

		public string Category
		{
			get{return category;}
			set{category = value;}
		}
		public string SubCategory
		{
			get{return subCategory;}
			set{subCategory = value;}
		}
		public string Function
		{
			get{return function;}
			set{function = value;}
		}
		public AlfaInstance Instance
		{
			get{return instance;}
			set{instance = value;}
		}
		public BFItem Parent
		{
			get{return parent;}
			set{parent = value;}
		}
	}


	public class BFImport
	{
		IAlfaContext cntx;
		ArrayList items = new ArrayList();
		AlfaClass bfClass;
		AlfaClass bfcClass;

		public BFImport(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public void Import()
		{
		}


		protected void ReadXml(XmlTextReader reader)
		{
			BFItem item = null;
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						
						// Fields default to "", so a missing Category, SubCategory or Function
						// element makes AddItem treat that level as absent.
						if(reader.Name == "BusinessFunction")
						{
							 item = new BFItem();
						}
						
						if(reader.Name == "Category")
						{
							 item.Category = reader.ReadString();
						}
						if(reader.Name == "SubCategory")
						{
							 item.SubCategory = reader.ReadString();
						}
						if(reader.Name == "Function")
						{
							 item.Function = reader.ReadString();
						}
						break;
						
					case XmlNodeType.EndElement :   
						
						if(reader.Name == "BusinessFunction")
						{
							 AddItem(item);
							item = null;
						}
						break;   
				}  
			}
		}

		private void AddItem(BFItem anItem)
		{
			//Find category item or create it
			BFItem catItem = FindCategoryItem(anItem.Category);
			// Example: Finance, Billing, Invoice yields Finance, then Billing with Parent Finance,
			// then Invoice with Parent Billing. Subcategories are stored as category nodes, so a
			// later record that puts Billing under another category reassigns its Parent.
			if (anItem.SubCategory != "")
			{
				BFItem subCatItem = FindCategoryItem(anItem.SubCategory);
				subCatItem.Parent = catItem;
				if(anItem.Function != "")
				{
					BFItem funItem = FindFunctionItem(anItem.Function);
					funItem.Parent = subCatItem;
				}
			}
			else
			{
				if(anItem.Function != "")
				{
					BFItem funItem = FindFunctionItem(anItem.Function);
					funItem.Parent = catItem;
				}
			}
		}

		/// <summary>
		/// Searches items linearly for the first node with this Category, and on a miss appends a
		/// new node, so each name maps to one node.
		/// </summary>
		private BFItem FindCategoryItem(string aCategory)
		{
			for(int i = 0 ; i < items.Count; i++)
			{
				BFItem item = (BFItem)items[i];
				if(item.Category == aCategory)
				{
					return item;
				}
			}
			BFItem newItem = new BFItem();
			newItem.Category = aCategory;
			items.Add(newItem);
			return newItem;
		}

		private BFItem FindFunctionItem(string aFun)
		{
			for(int i = 0 ; i < items.Count; i++)
			{
				BFItem item = (BFItem)items[i];
				if(item.Function == aFun)
				{
					return item;
				}
			}
			BFItem newItem = new BFItem();
			newItem.Function = aFun;
			items.Add(newItem);
			return newItem;
		}
		private void RescanAndSave()
		{
			int funcount = 0;
			int catcount = 0;
			for(int i = 0; i < items.Count;i++)
			{
				if( ((BFItem)items[i]).Function != "")
				{
					funcount++;
				}else
				{
					catcount++;
				}
			}
			// Each class gets an id block one larger than its node count. For example, 2
			// categories and 1 function reserve 3 and 2 ids, which the loop below hands out one
			// after another.
			int funid = cntx.ModelSource.ReserveInstanceId(bfClass, funcount +1);
			int catid = cntx.ModelSource.ReserveInstanceId(bfcClass, catcount +1);
			AlfaInstArray instances = new AlfaInstArray(200);
			for(int i = 0; i < items.Count;i++)
			{
				BFItem item = (BFItem)items[i];
				if( item.Function != "")
				{
					AlfaInstance fInstance = bfClass.CreateInstance(funid++);
					fInstance.PutValue("Name", item.Function );
					item.Instance = fInstance;
					instances.Add(fInstance);
				}else
				{
					AlfaInstance cInstance = bfcClass.CreateInstance(catid++);
					cInstance.PutValue("Name", item.Category );
					item.Instance = cInstance;
					instances.Add(cInstance);
				}
			}
			
			// Instances are inserted before any relation is added, so each Parent.Instance used
			// below already exists.
			cntx.ModelSource.InsertInstancesIntoDatabase(instances);
			
			cntx.StartTransaction();
			// flag becomes true only after every relation is added; an exception leaves it false
			// for EndTransaction.
			bool flag = false;
			try
			{	
				for(int i = 0; i < items.Count;i++)
				{
					BFItem item = (BFItem)items[i];
					// Function nodes link to their parent as "Category", and category nodes link
					// to theirs as "BelongsTo".
					if( item.Function != "")
					{
						if(item.Parent != null )
						{
							cntx.ModelSource.AddRelation(item.Instance, "Category", item.Parent.Instance);
						}		
					}else
					{
						if(item.Parent != null )
						{
							cntx.ModelSource.AddRelation(item.Instance, "BelongsTo", item.Parent.Instance);
						}	
					}
				}	
				flag = true;
			}
			finally
			{
				cntx.EndTransaction(flag);
			}
		}

		public virtual AlfaDataSet GetDataSet()
		{
			AlfaDataSet ds = cntx.CreateDataSet("","");
			ds.AddColumn("Category", AlfaValueType.String,false);
			ds.AddColumn("Function", AlfaValueType.String,false);
			for(int i = 0 ; i < items.Count; i++)
			{
				BFItem item = (BFItem)items[i];
				AlfaDataSetRow row = ds.AddEmptyRow();
				row[0].Set(item.Category);
				row[1].Set(item.Function);
			}
			return ds;
		}

	}
}
