using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin
{
	/// <summary>
	/// Класс, определяющий поведение редактора коллекций.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class PropGridCollectionHandler : AlfaExecutable
	{
        /// <summary>
        /// Поле, хранящее указатель на панель, в которую необходимо выводить список объектов коллекции.
        /// </summary>
        private AlfaPresentationDesignTree dTree;
        /// <summary>
        /// Поле, хранящее указатель на выбранный в панели объект.
        /// </summary>
        private object selectedObject = null;
        /// <summary>
        /// Поле, хранящее панель свойств, открывшую редактор.
        /// </summary>
        private AlfaPresentationPropertyGrid ownerGrid = null;
        /// <summary>
        /// Поле, хранящее дескриптор владельца свойства.
        /// </summary>
        private AlfaObjDescriptor objDescr = null;
		private AlfaStrArray errors = new AlfaStrArray();

		/// <summary>
		/// Поле, хранящее список объектов.
		/// </summary>
		private ArrayList lbxObjects = new ArrayList();

		/// <summary>
		/// Collection editor: edits a working copy of the collection in lbxObjects and writes it
		/// back to the property only when the view is closed with a positive result.
		/// </summary>
		public PropGridCollectionHandler()
		{
		}
		
		/// <summary>
		/// Метод, вызываемый при открытии окна редактора.
		/// </summary>
		/// <param name="aView">Окно редактора.</param>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				ownerGrid = aView.Activator as AlfaPresentationPropertyGrid;
				objDescr = ownerGrid.SelectedObject as AlfaObjDescriptor;
				IList prop = new ArrayList() ;
				// The objects are copied into lbxObjects, so add, remove and reorder change the
				// owner only once OnExitView writes the list back.
				IList collectionObjects = objDescr.GetObjectsForCollectionEditor((AlfaObjPropDescriptor)ownerGrid.CurrentMember,prop);
				lbxObjects.Clear();
				for (int i =0; i< collectionObjects.Count; i++)
				{
					lbxObjects.Add(collectionObjects[i]);
				}
				
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e);
			}
		}
		/// <summary>
		/// Метод, вызываемый при нажатии кнопки.
		/// </summary>
		/// <param name="aView">Окно редактора.</param>
		/// <param name="aCtrl">Кнопка.</param>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnButtonClick(IAlfaView aView,IAlfaControl aCtrl)
		{
			try
			{
				switch (aCtrl.Name)
				{
					case "btnAdd":
						IAlfaCollectionObjDescriptor colDescr = GetCollectionDesciptor() as IAlfaCollectionObjDescriptor;
						if (null != colDescr)
						{
							// The creator receives a copy of the current items, not the working
							// list itself.
							ArrayList pars = new ArrayList(lbxObjects.Count);
							for (int i=0; i < lbxObjects.Count; i++) 
								pars.Add(lbxObjects[i]);
							object res = colDescr.CreatePropertyInstance((AlfaObjPropDescriptor)ownerGrid.CurrentMember, pars);
							if (null != res)
							{
								lbxObjects.Add(res);
								// The new item becomes the selection, so the next tree rescan
								// selects its node.
								selectedObject = res;
							}
						}
						break;
					case "btnRemove":
						int remId = GetSelectedIndex();
						if (0 <= remId)
						{
							lbxObjects.RemoveAt(remId);
							// After removal the selection moves to the item that took the removed
							// one's place, or to the new last item. Example: remove index 2 of 3
							// and index 1 is selected; empty the list and selection becomes null.
							if (remId >= lbxObjects.Count)
								remId = lbxObjects.Count - 1; // last element
							if (0 <= remId)
								selectedObject = lbxObjects[remId];
							else
								selectedObject = null;
						}
						break;
					case "btnUp":
						int id = GetSelectedIndex();
						if (0 <= id)
						{
							object o = lbxObjects[id];
							lbxObjects.RemoveAt(id);
							// Moving the first item up wraps it to the end: [A,B,C] with A
							// selected becomes [B,C,A].
							if (id > 0)
								lbxObjects.Insert(id-1, o);
							else
								lbxObjects.Add(o);
						}
						break;
					case "btnDown":
						int id2 = GetSelectedIndex();
						if (0 <= id2)
						{
							object o2 = lbxObjects[id2];
							lbxObjects.RemoveAt(id2);
							// Moving the last item down wraps it to the front: [A,B,C] with C
							// selected becomes [C,A,B].
							if (id2 < lbxObjects.Count)
								lbxObjects.Insert(id2+1, o2);
							else
								lbxObjects.Insert(0, o2);
						}
						break;
				}
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// On cancel nothing is written back, so the owner keeps its original value.
			if (bRes)
			{	
				try
				{
					object result = null;
					AlfaObjDescriptor desc = GetCollectionDesciptor();
					// If no collection descriptor is found, result stays null and the property is
					// set to null.
					if (null != desc)
						result=(object)desc.SetObjectsFromCollectionEditor((AlfaObjPropDescriptor)ownerGrid.CurrentMember, lbxObjects);
					// изменить значение свойства	
					ownerGrid.CurrentMember.SetValue(((AlfaObjPropDescriptor)ownerGrid.CurrentMember).Owner, result);
				}
				catch(Exception e)
				{
					aView.ErrorState.Set(e);
				}
			}
		}

        [AlfaMethod("EditorHandler", "OnGetExplorerNodes")]
        public void OnGetExplorerNodes(AlfaPresentationDesignTree anObject)
		{
			try
			{
                // The tree and its width are captured only on the first call; later calls just
                // rebuild the nodes.
                if (null == dTree)  // to prevent from extra update while clicking cancel
                {
                    dTree = anObject;
                    dTree.ExplorerWidth = 300;
                }
				// Rebuilding from lbxObjects selects the node whose object is selectedObject, so
				// button actions show up here.
				RescanTree(selectedObject);
			}
			catch(Exception e)
			{
                anObject.ErrorState.Set(e);
			}		
		}

        [AlfaMethod("EditorHandler", "OnSelectExplorerNode")]
        public void OnSelectExplorerNode(AlfaPresentationDesignTree anObject, AlfaExplNode aNode)
        {
            try
            {
                SelectNode(aNode);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Функция, выполняемая для формирования контекстного меню дерева метаданых.
        /// </summary>
        /// <param name="anObject">Дерево метаданных.</param>
        /// <param name="aNode">Узел дерева метаданных.</param>
        /// <param name="aMenu">Контекстное меню.</param>
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
        }

        /// <summary>
        /// Функция, выполняемая при выборе какой-либо команды в контекстном меню дерева метаданных.
        /// </summary>
        /// <param name="anObject">Дерево объектов.</param>
        /// <param name="aCmd">Строка с командой.</param>
        [AlfaMethod("EditorHandler", "OnExecuteExplorerMenu")]
        public void OnExecuteExplorerMenu(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
            dTree.State_OLD.Clear();
        }

        /// <summary>
        /// Метод, возвращающий дескриптор, описывающий коллекцию.
        /// </summary>
        private AlfaObjDescriptor GetCollectionDesciptor()
        {
        	// The descriptor is either the collection itself or an item whose Parent is the
        	// collection; otherwise the result is null.
        	if (objDescr is IAlfaCollectionObjDescriptor)
        		return objDescr;
        	else if ((objDescr.Parent!= null) && (objDescr.Parent is IAlfaCollectionObjDescriptor))
        		return objDescr.Parent as AlfaObjDescriptor;
        	return null;
        }
        
		/// <summary>
		/// Метод, позволяющий пересканировать дерево.
		/// </summary>
		/// <param name="aSelObj">Объект, соответствующий узлу дерева, который следует выбрать.</param>
		private void RescanTree(object aSelObj)
		{
			try
			{
				errors.Clear();
				// All nodes are rebuilt from lbxObjects each time. If no object matches by
				// reference, the root stays selected.
				AlfaExplNode root = dTree.Explorer.RootNode as AlfaExplNode;
				root.ClearNodes();
				AlfaExplNode selNode = root; // if none has been added
				for (int i = 0; i < lbxObjects.Count; i++)
                {
                    object o = lbxObjects[i];					
					AlfaExplNode newNode = root.CreateNode(o.ToString()) as AlfaExplNode;
					newNode.Tag = o;
					// Matching is by reference, so equal but distinct objects are not selected.
					if (System.Object.ReferenceEquals(o, aSelObj))
						selNode = newNode;
				}
				SelectNode(selNode);
			}
			catch (Exception e)
			{
				// Errors are only collected into errors and are not passed on to the caller.
				errors.Add(e.Message);
			}
		}

		/// <summary>
		/// Метод, позволяющий выбрать в дереве метаданных какой-либо узел.
		/// </summary>
		/// <param name="aNode">Узел дерева метаданных, с которым выполняется работа.</param>
		private void SelectNode(AlfaExplNode aNode)
		{
			dTree.SelectedNode = aNode;
			// The order matters: the grid is filled before GridChanged is set, and selectedObject
			// is updated last.
			dTree.State_OLD.Node = aNode;
            SetPropertyGridObject(aNode);
			dTree.State_OLD.GridChanged = true;
			// записать новый выбранный объект коллекции
			selectedObject = aNode.Tag;
		}
		
		/// <summary>
		/// Метод, позволяющий позиционировать текущий узел дерева метаданных на указанном объекте после всех изменений.
		/// </summary>
		/// <param name="aStartNode">Узел дерева метаданных, с которого начинается работа.</param>
		/// <param name="anObj">Объект, с которым связан узел.</param>
		private void PrepareTreeUpdate(AlfaExplNode aStartNode, object anObj)
		{
			
			AlfaExplNode node = aStartNode.FindNode(anObj);
			if (null != node)
			{
				SelectNode(node);
				node.EnsureVisible();
				dTree.State_OLD.Node = aStartNode;
			}
			else
				SelectNode(aStartNode);
		}
		
		/// <summary>
		/// Метод, позволяющий конфигурировать узел в дереве метаданных.
		/// </summary>
		/// <param name="aNode">Узел дерева метаданных.</param>
		/// <param name="aSemObj">Семантический объект, с который связан узел.</param>
		private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
		{
			aNode.Tag = aSemObj;
			aNode.Text = aSemObj.ToString();
			aNode.Picture = "";
			aNode.HasMenu = false;
		}

        /// <summary>
        /// Метод, позволяющий создать в панели редактирования экземпляр соответствующего узлу объекта.
        /// </summary>
        /// <param name="aNode">Узел в дереве метаданных.</param>
        private void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (null == dTree.Grid) return;
            if (null == aNode) return;
            // The grid is cleared first, so it stays empty if no descriptor can be made for the
            // node.
            dTree.Grid.SelectedObject = null;
            var cod = GetCollectionDesciptor() as IAlfaCollectionObjDescriptor;
            if (null != cod)
            {
                AlfaObjDescriptor descType = (AlfaObjDescriptor)cod.CreatePropertyObjectDescriptor(dTree.Grid, aNode.Tag);
                if (null != descType)
                {
                    // Every edit in the grid triggers OnNodeChanged, which rebuilds the tree so
                    // node text follows ToString.
                    descType.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                    dTree.Grid.SelectedObject = descType;
                }
            }
        }

        /// <summary>
        /// Метод, выполняемый при изменении какого-либо поля объекта.
        /// </summary>
        /// <param name="sender">Кто редактировал.</param>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            AlfaExplNode node = dTree.SelectedNode;
            if (null == node) return;
            object oldTag = node.Tag;
            // The previously selected object is passed in so the same item stays selected after
            // the rebuild.
            RescanTree(oldTag);
            dTree.State_OLD.TreeChanged = true;
        }
        
		/// <summary>
		/// Метод, управляющий состоянием кнопок формы редактора.
		/// </summary>
		/// <param name="aView">Указатель на окно редактора.</param>
		private void EnableButtons(IAlfaView aView)
		{
			bool bEnabled = null != dTree.SelectedNode;
			int idx = GetSelectedIndex();
            IAlfaControl ctrl = null;
            ctrl = aView.FindControl("btnRemove");
            if (null != ctrl)
                ctrl.Enabled = bEnabled;
            ctrl = aView.FindControl("btnUp");
            if (null != ctrl)
                ctrl.Enabled = bEnabled && idx > 0;
            ctrl = aView.FindControl("btnDown");
            if (null != ctrl)
                ctrl.Enabled = bEnabled && idx >= 0 && idx < lbxObjects.Count-1;
        }

        /// <summary>
        /// Метод, возвращающий индекс выбранного объекта представления.
        /// </summary>
        /// <returns>индекс выбранного объекта представления.</returns>
        private int GetSelectedIndex()
		{
			if (null == dTree || null == dTree.SelectedNode)
				return -1;
			object obj = dTree.SelectedNode.Tag;
			for (int i=0;i<lbxObjects.Count; i++)
				if (lbxObjects[i] == obj)
					return i;
			return -1;
		}
	}
}
