/*
 * Mirrors a Bluetooth device's message folders and messages for a bound view. It drives a proxy
 * one request at a time and continues each multi-step job from the proxy's completion events.
 * _currentCommand records which job is running, and each event handler branches on it to issue the
 * next request (SetFolder, UpdateNode, UpdateMsgList, UpdateMsg, SetMsgStatus or DeleteMsg) until
 * the job is set back to MAP_NONE. Sync walks the whole folder tree depth first and caches each
 * folder's message list and message bodies by folder name in _mapDictionary. The read, unread,
 * delete and inbox jobs first step from the root down to their target folder along
 * _mapSelectedFolderPath, then act, then reload that folder's list and bodies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

using ValteNor.Infrastructure;
using ValteNor.Infrastructure.Events;
using ValteNor.Toolkit.Commands;
using CommApiInterop;
using CommApiInterop.TelriRio;

namespace ValteNor
{
	internal class MessageInboxViewModel: ObservableObject
	{
		/// <summary>
		/// Job currently driven through the proxy events. MAP_NONE means idle, and IsBusy, CanSync,
		/// CanDelete and CanUpdateInbox read it.
		/// </summary>
		private enum MAPCOMMAND{ MAP_NONE, MAP_UPDATE_FOLDER, MAP_UPDATE_MSGLIST, MAP_UPDATE_MSG, MAP_SET_MSG_READ_STATUS, MAP_SET_MSG_UNREAD_STATUS, MAP_UPDATE_INBOX, MAP_DELETE_MSG };

        private readonly IEventAggregator _eventAggregator;
        
        private readonly BluetoothDeviceInfo _deviceInfo;

				private readonly MapStoreProxy _mapStoreProxy;

				/// <summary>
				/// Top of the folder tree. InitNodes replaces it, which drops every node found by
				/// an earlier sync.
				/// </summary>
				private MapNodeItem _rootNode;

				/// <summary>
				/// Folder the proxy is positioned on while a sync walks the tree. It is also the
				/// folder whose list UpdateMsgList shows and the folder that the read, unread and
				/// delete jobs act on.
				/// </summary>
				private MapNodeItem _currentNode;
        
				/// <summary>
				/// Folder most recently passed to SetFolder while a job steps along
				/// _mapSelectedFolderPath.
				/// </summary>
				private MapNodeItem _pathNode;
				
				/// <summary>
				/// Leaf folder whose name equals inbox, ignoring case, found during Sync. It is
				/// null until then and again after a disconnect, and CanUpdateInbox needs it set.
				/// </summary>
				private MapNodeItem _inboxNode;
				
				private MapMsgListElement _curMsg;
				
				private MAPCOMMAND _currentCommand;
				
				private MapMessage _mapMsg;
				
				/// <summary>
				/// Path from a job's target folder up to the root: index 0 is the target and the
				/// last index is the root.
				/// </summary>
				private ObservableCollection<MapNodeItem> _mapSelectedFolderPath;
				
				private MapFolderCollection _mapCollectionItem = new MapFolderCollection();

				private MapMsgListCollection _mapMsgListCollectionItem = new MapMsgListCollection();

				/// <summary>
				/// Selected messages still waiting for a status change. The head is the one in
				/// progress and is removed when MessageStatusChanged fires.
				/// </summary>
				private MapMsgListCollection _mapMsgSetStatusCollectionItems = new MapMsgListCollection();			
			
				/// <summary>
				/// Selected messages still waiting to be deleted, handled head first in the same
				/// way as the status queue.
				/// </summary>
				private MapMsgListCollection _mapMsgDeleteCollectionItems = new MapMsgListCollection();
				
				/// <summary>
				/// Message lists keyed by folder DisplayName. They are filled during Sync and
				/// replaced whenever a job reloads a folder.
				/// </summary>
				private Dictionary<string, MapMsgListCollection> _mapDictionary = new Dictionary<string,MapMsgListCollection>();
				
				private string _filterText = string.Empty;
				
				/// <summary>
				/// Index into _mapSelectedFolderPath while a job steps down to its folder, then the
				/// index of the message whose body is being read.
				/// </summary>
				private int _msgCursor;
				
				private int _folderCursor;

				private DelegateCommand<object> _syncCommand;

				private DelegateCommand<object> _deleteCommand;

				private DelegateCommand<object> _deleteMsgCommand;

				private DelegateCommand<object> _setReadStatusCommand;

				private DelegateCommand<object> _setUnreadStatusCommand;

				private DelegateCommand<object> _updateInboxCommand;

	  		/// <summary>
	  		/// The proxy may be null, in which case no events are wired. The job starts at MAP_NONE
	  		/// and both cursors start at -1.
	  		/// </summary>
	  		public MessageInboxViewModel(BluetoothDeviceInfo deviceInfo, IEventAggregator eventAggregator, MapStoreProxy MapStoreProxy)
		    {
		        if (deviceInfo == null)
		        {
		            throw new ArgumentNullException("deviceInfo");
		        }
		        if (eventAggregator == null)
		        {
		            throw new ArgumentNullException("eventAggregator");
		        }

			      _deviceInfo = deviceInfo;
			      _eventAggregator = eventAggregator;
				
						if(MapStoreProxy != null)
						{
							_mapStoreProxy = MapStoreProxy;
							_mapStoreProxy.FldListContentChanged += MapStoreProxy_FldListContentChanged;
							_mapStoreProxy.MsgListContentChanged += MapStoreProxy_MsgListContentChanged;
							_mapStoreProxy.MessageContentChanged += MapStoreProxy_MessageContentChanged;
							_mapStoreProxy.MessageStatusChanged += MapStoreProxy_MessageStatusChanged;
							_mapStoreProxy.MessageDeleteChanged += MapStoreProxy_MessageDeleteChanged;
							_mapStoreProxy.IsConnectedChanged += MapStoreProxy_IsConnectedChanged;
							_mapStoreProxy.IsConnectedEvent += MapStoreProxy_ConnectedEventRaised;
							_mapStoreProxy.IsDisconnectedEvent += MapStoreProxy_DisconnectedEventRaise;
							_mapStoreProxy.IsFolderChanged += MapStoreProxy_IsFolderChanged;
						}
						InitNodes();

						SyncCommand = new DelegateCommand<object>(Sync, CanSync);						
						DeleteCommand = new DelegateCommand<object>(Delete, CanDelete);						
						SetReadStatusCommand = new DelegateCommand<object>(SetReadStatus, CanSetReadStatus);
						SetUnreadStatusCommand = new DelegateCommand<object>(SetUnreadStatus, CanSetUnreadStatus);
						UpdateInboxCommand = new DelegateCommand<object>(UpdateInbox, CanUpdateInbox);
						DeleteMsgCommand = new DelegateCommand<object>(DeleteMsg, CanDeleteMsg);
						
						
						_msgCursor = -1;
						_folderCursor = -1;
						_mapSelectedFolderPath = new ObservableCollection<MapNodeItem>();
					
						_currentCommand = MAPCOMMAND.MAP_NONE;
		    }
		    
				public string FilterText
				{
					get
					{
						return _filterText;
					}
					set
					{
						// Setting the same text does nothing; a new text is applied at once to the
						// view of the list currently shown.
						if (_filterText != value)
						{
							_filterText = value;
							RaisePropertyChanged("FilterText");
							FilterMsgName();
						}
					}
				}
		    
				public bool IsBusy
				{
					get
					{
						// Derived from _currentCommand, so it has no field of its own. Each change
						// of the job after construction is followed by
						// RaisePropertyChanged("IsBusy").
						if(_currentCommand == MAPCOMMAND.MAP_NONE)
						{
							return false;
						}
						else
						{
							return true;
						}
					}
				}
					
				public MapFolderCollection MapCollectionItem
				{
					get { return _mapCollectionItem; }
					set
					{
						if(_mapCollectionItem!=value)
						{
							_mapCollectionItem = value;
							RaisePropertyChanged("MapCollectionItem");
						}
					}
				}	
										
				public MapMsgListCollection MapMsgListCollectionItem
				{
					get{ return _mapMsgListCollectionItem; }
					set
					{
						if(_mapMsgListCollectionItem!=value)
						{
							_mapMsgListCollectionItem = value;
							RaisePropertyChanged("MapMsgListCollectionItem");
						}
					}
				}	
				
				public MapMessage MapMsg
				{
					get{ return _mapMsg; }
					set
					{
						if(_mapMsg == null)
						{
							_mapMsg = value;
							RaisePropertyChanged("MapMsg");
						}
						if(_mapMsg!=value)
						{
							_mapMsg = value;
							RaisePropertyChanged("MapMsg");
						}
					}
				}	
				
				public MapNodeItem RootNode
			  {
			  	get { return _rootNode; }
			    set
			    {
			 			if(_rootNode!=value)
			      {
			          _rootNode = value;
			          RaisePropertyChanged("RootNode");
			      }
			    }
			  }
  				
				public MapNodeItem CurrentNode
			  {
			  	get { return _currentNode; }
			    set
			    {
			 			if(_currentNode!=value)
			      {
			          _currentNode = value;
			          RaisePropertyChanged("CurrentNode");
			      }
			    }
			  }  		
		
  			public MapMsgListElement CurMsg
				{
					get
					{ 
						return _curMsg;
					}
					set
					{
						// Once a message is held, a null value is ignored and a new value is taken
						// only when its handle differs, so reselecting the same message raises no
						// change.
						if(_curMsg == null)
						{
							_curMsg = value;
							RaisePropertyChanged("CurMsg");
						}
						else
						{
							if(value != null)
							{
								if(_curMsg.handle != value.handle)
								{
									_curMsg = value;
									RaisePropertyChanged("CurMsg");
								}
							}
						}
					}		
				}  						
				
				/// <summary>
				/// The root starts as non-leaf and not extended so that the first
				/// FldListContentChanged of a sync fills its children. The folder collection then
				/// holds only this new root.
				/// </summary>
				private void InitNodes()
				{
					RootNode = new MapNodeItem{DisplayName = "Root", ParentNode = null, IsLeafNode = false, HasExtended = false};
	  			
					_mapCollectionItem.Clear();
	  			_mapCollectionItem.Add(RootNode);
				}
		
				public void UpdateMsgList()
				{
					// The current folder's list must already be stored in _mapDictionary; a
					// missing name throws KeyNotFoundException.
					MapMsgListCollectionItem = _mapDictionary[_currentNode.DisplayName];
				}
				
				public void UpdateMsg()
				{
					// Requires CurMsg to be set. The reply is handled by the MAP_UPDATE_MSG branch
					// of MapStoreProxy_MessageContentChanged.
					_currentCommand = MAPCOMMAND.MAP_UPDATE_MSG;
					RaisePropertyChanged("IsBusy");
					_mapStoreProxy.UpdateMsg(_curMsg);
				}
				
				/// <summary>
				/// Acts only during Sync, after UpdateNode has listed the subfolders of
				/// _currentNode, and chooses the next step of the depth-first walk.
				/// </summary>
				private void MapStoreProxy_FldListContentChanged(object sender, EventArgs e)
				{
					if(_currentCommand == MAPCOMMAND.MAP_UPDATE_FOLDER)
					{
						// With no subfolders the folder is a leaf, so its messages are requested
						// next and the walk resumes from MapStoreProxy_MsgListContentChanged.
						if(_mapStoreProxy.Mapfile.FolderList.Count == 0)
						{
							_currentNode.IsLeafNode = true;
							_currentNode.HasExtended = true;
							
							string currentFolderName = _currentNode.DisplayName;
							currentFolderName = currentFolderName.ToLower();
													
		          // Names are compared after lowering, so Inbox or INBOX also counts. If several
		          // leaves match, the last one visited is kept.
		          if(currentFolderName.CompareTo("inbox") == 0)
		          {
		          	_inboxNode = _currentNode;
		          }
							_mapStoreProxy.UpdateMsgList(_currentNode);
							return;
						}
						
						// Children already exist, so this folder was expanded earlier and the walk
						// has just climbed back to it from a child.
						if(_currentNode.ChildNodes.Count > 0)
						{
							// _folderCursor is the index of the child visited last (set when the
							// walk climbs back from it), and -1 means none has been visited yet.
							bool isAllExtended = true;
							for(int i = 0; i < _currentNode.ChildNodes.Count;i++)
							{
								if(_currentNode.ChildNodes[i].HasExtended == false)
								{
									isAllExtended = false;
								}
							}

							// For example, with three children and _folderCursor 0 after returning
							// from the first, the cursor becomes 1 and the second child is opened.
							// After returning from the third the cursor is 2, so the walk climbs
							// instead; it also climbs once every child is extended.
							if(_folderCursor < _currentNode.ChildNodes.Count - 1 && isAllExtended == false)
							{
								_folderCursor++;
								_currentNode = _currentNode.ChildNodes[_folderCursor];
								_mapStoreProxy.SetFolder(_currentNode);
							}
							else if(_currentNode.ParentNode == null)
							{
								// Back at the root with every child walked: the sync ends here.
								_currentCommand = MAPCOMMAND.MAP_NONE;
								RaisePropertyChanged("IsBusy");
							}
							else
							{
								// Recording this folder's index lets the parent go on with its
								// next sibling.
								_folderCursor = _currentNode.ParentNode.ChildNodes.IndexOf(_currentNode);
								_currentNode = _currentNode.ParentNode;
								_mapStoreProxy.SetFolder(_currentNode);
							}
						}
						else
						{							
							// First visit of a folder with subfolders: they are attached as
							// children and the walk descends into the first one. ChildNodes[0]
							// exists because FolderList was not empty.
							_currentNode.IsLeafNode = false;
	  					_currentNode.HasExtended = true;						

							foreach(var node in _mapStoreProxy.Mapfile.FolderList)
							{																							
								node.ParentNode = _currentNode;
													
								_currentNode.ChildNodes.Add(node);
							}
							
							_currentNode = _currentNode.ChildNodes[0];
							_mapStoreProxy.SetFolder(_currentNode);
						}
					}
				}
		
				private void MapStoreProxy_MsgListContentChanged(object sender, EventArgs e)
				{
					// Clearing the text removes any filter from the view of the list shown before
					// the new list arrives.
					FilterText = string.Empty;	
					
					// After a status change or a delete, the current folder's list is stored again
					// and every body is re-read, one UpdateMsg per MessageContentChanged.
					if(_mapStoreProxy.IsConnected == true && (_currentCommand == MAPCOMMAND.MAP_SET_MSG_READ_STATUS || _currentCommand == MAPCOMMAND.MAP_SET_MSG_UNREAD_STATUS || _currentCommand == MAPCOMMAND.MAP_DELETE_MSG))
					{
						_mapDictionary[_currentNode.DisplayName] = _mapStoreProxy.Mapfile.MsgList;
						
						if(_mapStoreProxy.Mapfile.MsgList.Count > 0)
						{
							_msgCursor = 0;
							
							_mapStoreProxy.UpdateMsg(_mapDictionary[_currentNode.DisplayName][_msgCursor]);
						}
						else
						{
							// An emptied folder ends the job at once and shows the empty list.
							_currentCommand = MAPCOMMAND.MAP_NONE;
							RaisePropertyChanged("IsBusy");
							UpdateMsgList();
						}
					}
					else if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_UPDATE_INBOX)
					{
						// The inbox list is stored under the inbox name even when another folder
						// is selected. The visible list is swapped only when the selected folder
						// has that name.
						if(_inboxNode != null)
						{
							_mapDictionary[_inboxNode.DisplayName] = _mapStoreProxy.Mapfile.MsgList;
							
							if(_mapStoreProxy.Mapfile.MsgList.Count > 0)
							{
								_msgCursor = 0;
								
								_mapStoreProxy.UpdateMsg(_mapDictionary[_inboxNode.DisplayName][_msgCursor]);
							}
							else
							{
								_currentCommand = MAPCOMMAND.MAP_NONE;	
								RaisePropertyChanged("IsBusy");
								
								if(_currentNode.DisplayName.CompareTo(_inboxNode.DisplayName) == 0)
								{
									UpdateMsgList();
								}
							}
						}
					}
					else
					{
						// The dictionary is keyed by name, so of two folders with one name the last
						// one read is kept.
						_mapDictionary[_currentNode.DisplayName] = _mapStoreProxy.Mapfile.MsgList;					
						
						// Sync step: an empty leaf returns straight to its parent; otherwise its
						// bodies are read before the walk climbs.
						if(_mapStoreProxy.Mapfile.MsgList.Count == 0)
						{
							_folderCursor = _currentNode.ParentNode.ChildNodes.IndexOf(_currentNode);
							_currentNode = _currentNode.ParentNode;
							_mapStoreProxy.SetFolder(_currentNode);
						}
						else
						{
							if(_mapStoreProxy.Mapfile.MsgList.Count > 0)
							{
								_msgCursor = 0;
								
								_mapStoreProxy.UpdateMsg(_mapDictionary[_currentNode.DisplayName][_msgCursor]);
							}
						}
					}
				}

				private void MapStoreProxy_MessageContentChanged(object sender, EventArgs e)
				{
					if(_currentCommand == MAPCOMMAND.MAP_UPDATE_MSG)
					{
						// UpdateMsg read the one selected message: its body is kept and the
						// command ends.
						_curMsg.message = _mapStoreProxy.Mapfile.MapMsg.envelope.content.messages[0].message;
						_currentCommand = MAPCOMMAND.MAP_NONE;
						RaisePropertyChanged("IsBusy");
					}
					else if(_mapStoreProxy.IsConnected == true && (_currentCommand == MAPCOMMAND.MAP_SET_MSG_READ_STATUS || _currentCommand == MAPCOMMAND.MAP_SET_MSG_UNREAD_STATUS || _currentCommand == MAPCOMMAND.MAP_DELETE_MSG))
					{					
						// _msgCursor indexes the reloaded list. Each reply stores one body and
						// requests the next, and the last reply ends the job and republishes the
						// list.
						_mapDictionary[_currentNode.DisplayName][_msgCursor].message = _mapStoreProxy.Mapfile.MapMsg.envelope.content.messages[0].message;
						
						_msgCursor++;
					
						if(_msgCursor < _mapDictionary[_currentNode.DisplayName].Count)
						{
							_mapStoreProxy.UpdateMsg(_mapDictionary[_currentNode.DisplayName][_msgCursor]);
						}
						else
						{	
							_currentCommand = MAPCOMMAND.MAP_NONE;	
							RaisePropertyChanged("IsBusy");
							UpdateMsgList();
						}
					}
					else if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_UPDATE_INBOX)
					{
						if(_inboxNode != null)
						{
							// Same body-by-body read as above, but always against the inbox list.
							_mapDictionary[_inboxNode.DisplayName][_msgCursor].message = _mapStoreProxy.Mapfile.MapMsg.envelope.content.messages[0].message;
						
							_msgCursor++;
					
							if(_msgCursor < _mapDictionary[_inboxNode.DisplayName].Count)
							{
								_mapStoreProxy.UpdateMsg(_mapDictionary[_inboxNode.DisplayName][_msgCursor]);
							}
							else
							{
								_currentCommand = MAPCOMMAND.MAP_NONE;	
								RaisePropertyChanged("IsBusy");
								
								if(_currentNode.DisplayName.CompareTo(_inboxNode.DisplayName) == 0)
								{
									UpdateMsgList();
								}
							}
						}
					}
					else
					{							
						// Sync step: after the last body, for example when _msgCursor reaches 3 in
						// a list of three, the walk climbs to the parent folder.
						_mapDictionary[_currentNode.DisplayName][_msgCursor].message = _mapStoreProxy.Mapfile.MapMsg.envelope.content.messages[0].message;
						
						_msgCursor++;
					
						if(_msgCursor < _mapDictionary[_currentNode.DisplayName].Count)
						{
							_mapStoreProxy.UpdateMsg(_mapDictionary[_currentNode.DisplayName][_msgCursor]);
						}
						else 
						{	
							if(_msgCursor == _mapDictionary[_currentNode.DisplayName].Count)
							{
								_folderCursor = _currentNode.ParentNode.ChildNodes.IndexOf(_currentNode);
								_currentNode = _currentNode.ParentNode;
								_mapStoreProxy.SetFolder(_currentNode);
							}
						}
					}
				}
				
				/// <summary>
				/// The finished message is at the head of the queue. Once the queue is empty, the
				/// current folder's list is reloaded, which re-reads the bodies and then ends the
				/// job.
				/// </summary>
				private void MapStoreProxy_MessageStatusChanged(object sender, EventArgs e)
				{
					if(_mapStoreProxy.IsConnected == true && (_currentCommand == MAPCOMMAND.MAP_SET_MSG_READ_STATUS || _currentCommand == MAPCOMMAND.MAP_SET_MSG_UNREAD_STATUS))
					{			
						if(_mapMsgSetStatusCollectionItems.Count > 0)
						{			
							_mapMsgSetStatusCollectionItems.Remove(_mapMsgSetStatusCollectionItems[0]);
						}
						if(_mapMsgSetStatusCollectionItems.Count > 0)
						{
							_mapStoreProxy.SetMsgStatus(_mapMsgSetStatusCollectionItems[0]);
						}
						else
						{						
							_mapStoreProxy.UpdateMsgList(_currentNode);
						}
					}
				}
				
				/// <summary>
				/// Deletes are sent one per event in selection order, like status changes, and the
				/// folder is reloaded after the last one.
				/// </summary>
				private void MapStoreProxy_MessageDeleteChanged(object sender, EventArgs e)
				{
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_DELETE_MSG)
					{			
						if(_mapMsgDeleteCollectionItems.Count > 0)
						{			
							_mapMsgDeleteCollectionItems.Remove(_mapMsgDeleteCollectionItems[0]);
						}
						
						if(_mapMsgDeleteCollectionItems.Count > 0)
						{
							_mapStoreProxy.DeleteMsg(_mapMsgDeleteCollectionItems[0]);
						}
						else
						{						
							_mapStoreProxy.UpdateMsgList(_currentNode);
						}
					}
				}
				
				/// <summary>
				/// Starts the sync walk at the root once the proxy connects; other jobs ignore this
				/// event.
				/// </summary>
				private void MapStoreProxy_ConnectedEventRaised(object sender, EventArgs e)
				{
					if(_currentCommand == MAPCOMMAND.MAP_UPDATE_FOLDER)
					{			
						_currentNode = _rootNode;
						
						_mapStoreProxy.SetFolder(_currentNode);
					}
				}				
		
				private void MapStoreProxy_DisconnectedEventRaise(object sender, EventArgs e)
				{
					// A disconnect cancels any job and drops the folder tree, the cached lists and
					// the inbox node, so Sync must run again before UpdateInbox is enabled.
					_currentCommand = MAPCOMMAND.MAP_NONE;
					RaisePropertyChanged("IsBusy");
					
					_mapDictionary.Clear();
					_mapMsgListCollectionItem.Clear();
					InitNodes();
					_inboxNode = null;					
				}
				
				private void MapStoreProxy_IsConnectedChanged(object sender, EventArgs e)
				{
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_UPDATE_FOLDER)
					{
						return;
					}
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_SET_MSG_READ_STATUS)
					{
						return;
					}
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_SET_MSG_UNREAD_STATUS)
					{
						return;
					}
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_UPDATE_INBOX)
					{
						return;
					}
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_DELETE_MSG)
					{
						return;
					}	
				}
				
				/// <summary>
				/// Fires after each SetFolder. During Sync the new folder's subfolders are
				/// requested. For the other jobs _msgCursor walks _mapSelectedFolderPath down from
				/// the root, and once it reaches index 0 the proxy is on the target folder and the
				/// job's own request is sent.
				/// </summary>
				private void MapStoreProxy_IsFolderChanged(object sender, EventArgs e)
				{
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_UPDATE_FOLDER)
					{			
						_mapStoreProxy.UpdateNode(_currentNode);
						return;
					}
					if(_mapStoreProxy.IsConnected == true && (_currentCommand == MAPCOMMAND.MAP_SET_MSG_READ_STATUS || _currentCommand == MAPCOMMAND.MAP_SET_MSG_UNREAD_STATUS))
					{						
						// For example, path [leaf, A, root] starts with _msgCursor 2 at the root.
						// The next two events move it to 1 (A) and then 0 (leaf), and the event
						// after that sends the first status change.
						if(_msgCursor > 0)
						{	
							_msgCursor--;
							_pathNode = _mapSelectedFolderPath[_msgCursor];
							_mapStoreProxy.SetFolder(_pathNode);
						}
						else
						{
							if(_mapMsgSetStatusCollectionItems.Count > 0)
							{
								_mapStoreProxy.SetMsgStatus(_mapMsgSetStatusCollectionItems[0]);
							}
						}
						return;
					}
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_UPDATE_INBOX)
					{			
						if(_msgCursor > 0)
						{	
							_msgCursor--;
							_pathNode = _mapSelectedFolderPath[_msgCursor];
							_mapStoreProxy.SetFolder(_pathNode);
						}
						else
						{
							// After the walk, _pathNode is the inbox node at index 0.
							_mapStoreProxy.UpdateMsgList(_pathNode);
						}
						return;
					}
					if(_mapStoreProxy.IsConnected == true && _currentCommand == MAPCOMMAND.MAP_DELETE_MSG)
					{			
						if(_msgCursor > 0)
						{	
							_msgCursor--;
							_pathNode = _mapSelectedFolderPath[_msgCursor];
							_mapStoreProxy.SetFolder(_pathNode);
						}
						else
						{
							if(_mapMsgDeleteCollectionItems.Count > 0)
							{
								_mapStoreProxy.DeleteMsg(_mapMsgDeleteCollectionItems[0]);
							}
						}
					}	
				}
		
				private void FilterMsgName()
				{
					// If collection item is null - it is not issue - just return
					if(MapMsgListCollectionItem == null)
					{
						return;
					}
		
					// Reset collection view
					ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(MapMsgListCollectionItem);
					// A null predicate from empty text removes filtering, so every message shows.
					view.Filter = MapMsgFilter.FromFilterText(FilterText);
				}
		    
				public DelegateCommand<object> SyncCommand
				{
					get { return _syncCommand; }
					private set
					{
						if(_syncCommand != value)
						{
							_syncCommand = value;
							RaisePropertyChanged("SyncCommand");
						}
					}
				}
				
				/// <summary>
				/// The cache is cleared before Update. The walk itself begins when the proxy raises
				/// IsConnectedEvent while the job is MAP_UPDATE_FOLDER.
				/// </summary>
				private void Sync(object parameter)
				{
					_currentCommand = MAPCOMMAND.MAP_UPDATE_FOLDER;
					RaisePropertyChanged("IsBusy");
						
					_mapDictionary.Clear();
					_mapMsgListCollectionItem.Clear();
					InitNodes();
											
					_mapStoreProxy.Update();
				}
				
				private bool CanSync(object parameter)
				{
					if(_currentCommand == MAPCOMMAND.MAP_NONE)
					{
						return true;
					}
					else
					{
						return false;
					}
				}	
  		
				public DelegateCommand<object> DeleteCommand
				{
					get { return _deleteCommand; }
					private set
					{
						if(_deleteCommand != value)
						{
							_deleteCommand = value;
							RaisePropertyChanged("DeleteCommand");
						}
					}
				}
						
				/// <summary>
				/// Clears only the local cache and folder tree; no request goes through the proxy.
				/// </summary>
				private void Delete(object parameter)
				{
					_mapDictionary.Clear();
					_mapMsgListCollectionItem.Clear();
					InitNodes();
				}
				
				private bool CanDelete(object parameter)
				{
					// Enabled only when idle and something is cached.
					if(_mapDictionary.Count > 0 || _mapMsgListCollectionItem.Count > 0)
					{
						if(_currentCommand == MAPCOMMAND.MAP_NONE)
						{
							return true;
						}
					}
						
					return false;
				}	
				
				public DelegateCommand<object> DeleteMsgCommand
				{
					get { return _deleteMsgCommand; }
					private set
					{
						if(_deleteMsgCommand != value)
						{
							_deleteMsgCommand = value;
							RaisePropertyChanged("DeleteMsgCommand");
						}
					}
				}
						
				/// <summary>
				/// The parameter is the list of selected items, and a delete starts only when the
				/// current folder is a leaf. The folder path is built from the bottom up and the
				/// walk starts at the root.
				/// </summary>
				private void DeleteMsg(object parameter)
				{				
					_mapMsgDeleteCollectionItems.Clear();
										
					IList items = parameter as IList;
            
		      foreach (var item in items)
		      {
						var mapitem = item as MapMsgListElement;
						
						_mapMsgDeleteCollectionItems.Add(mapitem);
		      }
					
					if(_mapMsgDeleteCollectionItems.Count > 0 && _currentNode.IsLeafNode)
					{
						_currentCommand = MAPCOMMAND.MAP_DELETE_MSG;
						RaisePropertyChanged("IsBusy");
						
						_mapSelectedFolderPath.Clear();
						
            _pathNode = _currentNode;
						while(true)
						{
							_mapSelectedFolderPath.Add(_pathNode);
							
							if(_pathNode.ParentNode != null)
							{
								_pathNode = _pathNode.ParentNode;
							}
							else
							{
								break;
							}
						}
						
						// _pathNode is now the root, so this is the last index; for example, a
						// leaf two levels down gives [leaf, parent, root] and a cursor of 2.
						_msgCursor = _mapSelectedFolderPath.IndexOf(_pathNode);
						
						_mapStoreProxy.SetFolder(_pathNode);						
					}	
				}	
				
				private bool CanDeleteMsg(object parameter)
				{				
					// Enabling follows the proxy's own busy flag rather than _currentCommand, as
					// it does for the read and unread commands.
					return !(_mapStoreProxy.IsBusy);
				}	
				
  			public DelegateCommand<object> SetReadStatusCommand
				{
					get { return _setReadStatusCommand; }
					set
					{
						if(_setReadStatusCommand != value)
						{
							_setReadStatusCommand = value;
							RaisePropertyChanged("SetReadStatusCommand");
						}
					}
				}
		    
		    private void SetReadStatus(object parameter)
		    {
		    	_mapMsgSetStatusCollectionItems.Clear();
		    					
					IList items = parameter as IList;
            
		      foreach (var item in items)
		      {
						var mapitem = item as MapMsgListElement;
						
						// Only messages whose read flag is not 1 are queued, so messages already
						// read cost no request. If none remain, no job starts.
						if(mapitem.read != 1)
						{
							_mapMsgSetStatusCollectionItems.Add(mapitem);
						}
		      }		      
		    	
		    	if(_mapMsgSetStatusCollectionItems.Count > 0 && _currentNode.IsLeafNode == true)
		    	{
		    		_currentCommand = MAPCOMMAND.MAP_SET_MSG_READ_STATUS;
						RaisePropertyChanged("IsBusy");
						
						_mapSelectedFolderPath.Clear();
						
            _pathNode = _currentNode;
						while(true)
						{
							_mapSelectedFolderPath.Add(_pathNode);
							
							if(_pathNode.ParentNode != null)
							{
								_pathNode = _pathNode.ParentNode;
							}
							else
							{
								break;
							}
						}
						
						_msgCursor = _mapSelectedFolderPath.IndexOf(_pathNode);
						
						_mapStoreProxy.SetFolder(_pathNode);						
		    	}
		    }
		    
		    private bool CanSetReadStatus(object parameter)
		    {
		    	return !(_mapStoreProxy.IsBusy);
		    }
		    
		    public DelegateCommand<object> SetUnreadStatusCommand
				{
					get { return _setUnreadStatusCommand; }
					set
					{
						if(_setUnreadStatusCommand != value)
						{
							_setUnreadStatusCommand = value;
							RaisePropertyChanged("SetUnreadStatusCommand");
						}
					}
				}
		    
		    private void SetUnreadStatus(object parameter)
		    {
		    	_mapMsgSetStatusCollectionItems.Clear();
		    							
					IList items = parameter as IList;
            
		      foreach (var item in items)
		      {
						var mapitem = item as MapMsgListElement;
						
						// Mirror of SetReadStatus: messages whose read flag is 0 are skipped.
						if(mapitem.read != 0)
						{
							_mapMsgSetStatusCollectionItems.Add(mapitem);
						}
		      }
		      
		    	if(_mapMsgSetStatusCollectionItems.Count > 0 && _currentNode.IsLeafNode == true)
		    	{
		    		_currentCommand = MAPCOMMAND.MAP_SET_MSG_UNREAD_STATUS;
						RaisePropertyChanged("IsBusy");
						
						_mapSelectedFolderPath.Clear();
						
            _pathNode = _currentNode;
						while(true)
						{
							_mapSelectedFolderPath.Add(_pathNode);
							
							if(_pathNode.ParentNode != null)
							{
								_pathNode = _pathNode.ParentNode;
							}
							else
							{
								break;
							}
						}
						
						_msgCursor = _mapSelectedFolderPath.IndexOf(_pathNode);
						
						_mapStoreProxy.SetFolder(_pathNode);						
		    	}
		    }
		    
		    private bool CanSetUnreadStatus(object parameter)
		    {
		    	return !(_mapStoreProxy.IsBusy);
		    }
		    
  			public DelegateCommand<object> UpdateInboxCommand
				{
					get { return _updateInboxCommand; }
					set
					{
						if(_updateInboxCommand != value)
						{
							_updateInboxCommand = value;
							RaisePropertyChanged("UpdateInboxCommand");
						}
					}
				}
		    
		    private void UpdateInbox(object parameter)
		    {
		    	// CanUpdateInbox allows this only when idle and after an inbox has been found. The
		    	// walk goes from the root down to _inboxNode, and the list request is sent from
		    	// MapStoreProxy_IsFolderChanged.
		    	_currentCommand = MAPCOMMAND.MAP_UPDATE_INBOX;
		    	RaisePropertyChanged("IsBusy");
		    	
		    	if(_inboxNode != null)
		    	{
						_mapSelectedFolderPath.Clear();
						
            _pathNode = _inboxNode;
						while(true)
						{
							_mapSelectedFolderPath.Add(_pathNode);
							
							if(_pathNode.ParentNode != null)
							{
								_pathNode = _pathNode.ParentNode;
							}
							else
							{
								break;
							}
						}
						
						_msgCursor = _mapSelectedFolderPath.IndexOf(_pathNode);
						
						_mapStoreProxy.SetFolder(_pathNode);		  				
		    	}
				}
			
				private bool CanUpdateInbox(object parameter)
				{
					if(_currentCommand == MAPCOMMAND.MAP_NONE)
					{
						if(_inboxNode != null)
						{
							return true;
						}
					}
	
					return false;
				}			
		}
}
