/*
 * UGSearchControl holds two inner search controls, a Pelnerix one and an SQL one, and passes
 * nearly every call, event and command on to them. UGController.IsSqlDllInited decides which child
 * reports form visibility. Publisher events go to the Pelnerix child. The SQL child's delegates
 * are wired only after the controller signals Initted. Queries ask the Pelnerix child first and
 * fall back to the SQL child. The file also defines small holders for found items, one search
 * run's state, advanced-search window placement and node selection.
 */
using System;
using AsyncClient;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
	public class UGSearchControl : UGContainer
	{
		public const string Asterisk = "*";
		public const string DateFormat = "dd.MM.yyyy";

		public enum SqlSearchMods
		{
			Query,
			Simplified,
			Related,
			Form,
		}

		/// <summary>
		/// Static, so one mode is shared by every instance; it starts as Simplified.
		/// </summary>
		public static SqlSearchMods SqlSearchMode = SqlSearchMods.Simplified;

		private readonly UGPelnerixSearchControl _pelnerixSearchControl;
		private readonly CommonSqlSearchControl _sqlSearchControl;

		public bool SearchFormVisible
		{
			get
			{
				// When the SQL DLL is not initialised the Pelnerix child answers, otherwise the
				// SQL child does; the result is false if the chosen child is null.
				if (!UGController.IsSqlDllInited && _pelnerixSearchControl != null)
				{
					return _pelnerixSearchControl.SearchFormVisible;
				}
				else if (UGController.IsSqlDllInited && _sqlSearchControl != null)
				{
					return _sqlSearchControl.SearchFormVisible;
				}
				return false;
			}
		}

		public UGSearchControl()
		{
			_pelnerixSearchControl = new UGPelnerixSearchControl();
			_sqlSearchControl = new CommonSqlSearchControl();
			ContainerName = "UGSearchControl";
		}

		#region Initialization
		/// <summary>
		/// Starts both children, Pelnerix first; only the Pelnerix child receives the extended-form
		/// flag.
		/// </summary>
		public void StartSearch(bool fromExtededSearchForm = false)
		{
			_pelnerixSearchControl.StartSearch(fromExtededSearchForm);
			_sqlSearchControl.StartSearch();
		}

		private void Log(LogType type, String text)
		{
			// For example, ControlOwned "A" and text "x" log "[UGSearchControl][A]x", with no
			// separator before the text.
			Logger.Log(type, String.Format("[UGSearchControl][{0}]{1}", ControlOwned, text), false);
		}

		protected override void InitDelegates()
		{
			// Three handlers pass straight to the Pelnerix child; Initted also wires up the SQL
			// child.
			mPublisher.StartedSearch += OnStartedSearch;
			mPublisher.SearchItemGot += OnSearchItemFound;
			mPublisher.RealtimeIndexEnded += OnRealtimeIndexEnded;
			mPublisher.Initted += OnControllerInited;
		}

		private QueryState OnStartedSearch(Searcher searcher)
		{
			return _pelnerixSearchControl.OnStartedSearch(searcher);
		}

		private QueryState OnSearchItemFound(ItemInfo item, String toElement)
		{
			return _pelnerixSearchControl.OnSearchItemFound(item, toElement);
		}

		private QueryState OnRealtimeIndexEnded(IndexTask task)
		{
			return _pelnerixSearchControl.OnRealtimeIndexEnded(task);
		}

		void OnControllerInited()
		{
			_pelnerixSearchControl.OnControllerInited();
			// The SQL child hooks its delegates here rather than in InitDelegates, so it is not
			// hooked until the controller reports it is initialised.
			_sqlSearchControl.InitDelegates();
		}

		public override void Notification(UGCommand command, Object obj, String toElement = "")
		{
			try
			{
				switch (command)
				{
					case UGCommand.SetPublisher:
						{
							// A publisher is accepted by the base only once; a later SetPublisher
							// leaves the current one in place at this level.
							if (mPublisher == null)
							{
								base.Notification(command, obj, toElement);
							}
							break;
						}
					default:
						{
							// toElement is not passed, so the base receives its default value for
							// it.
							base.Notification(command, obj);
							break;
						}
				}
				// Both children get every command, including a SetPublisher the base ignored, with
				// the original toElement.
				_pelnerixSearchControl.Notification(command, obj, toElement);
				_sqlSearchControl.Notification(command, obj, toElement);
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed; if the base throws, neither child is notified.
				Log(LogType.llError, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
			}

		}
		public override object Query(UGCommand command, Object obj, String toElement = "")
		{
			try
			{
				// A null result means the Pelnerix child did not handle the command, and only then
				// is the SQL child asked. An exception also ends in null, the same as an unhandled
				// command.
				var ret = _pelnerixSearchControl.Query(command, obj, toElement);
				if (ret == null)
				{
					ret = _sqlSearchControl.Query(command, obj, toElement);
				}
				return ret;
			}
			catch (Exception ex)
			{
				Log(LogType.llError, "Query Error: " + command + " " + ex.Message + " " + ex.StackTrace);
			}
			return null;
		}

		#endregion

		#region Public Methods

		public void OnSqlTextChanged(String text)
		{
			_sqlSearchControl.OnSqlTextChanged(text);
		}

		public String QueryStringPelnerix
		{
			get { return _pelnerixSearchControl.QueryString; }
			set { _pelnerixSearchControl.QueryString = value; }
		}

		public bool PreventCloseOnLoseFocus
		{
			// The flag is static on UGCommonSearchControl, so setting it here affects all search
			// controls.
			get { return UGCommonSearchControl.PreventCloseOnLoseFocus; }
			set { UGCommonSearchControl.PreventCloseOnLoseFocus = value; }
		}

		public void LoadSearchFields(FindQuery query)
		{
			_pelnerixSearchControl.LoadSearchFields(query);
		}

		public String CreateStringFromQuery(FindQuery query, bool searchWithIncorrectQuery = true)
		{
			return _pelnerixSearchControl.CreateStringFromQuery(query, searchWithIncorrectQuery);
		}

		public void ClearSearchFields(bool clearScope)
		{
			_pelnerixSearchControl.ClearSearchFields(clearScope);
		}

		public static String GetSearchTabCaption(Int32 searchId, FindQuery query, Int32 foundCount)
		{
			return UGPelnerixSearchControl.GetSearchTabCaption(searchId, query, foundCount);
		}

		public static String GetSearchQueryCaption(FindQuery query, Int32 searchId, Boolean truncateQuery)
		{
			return UGPelnerixSearchControl.GetSearchQueryCaption(query, searchId, truncateQuery);
		}

		public bool IncludeAdditionalMailboxes
		{
			get { return _pelnerixSearchControl.IncludeAdditionalMailboxes; }
			set { _pelnerixSearchControl.IncludeAdditionalMailboxes = value; }
		}

		public bool IsScopeUserDefined
		{
			get { return _pelnerixSearchControl.IsScopeUserDefined; }
		}

		public Boolean IsValidQuery(String queryString)
		{
			return _pelnerixSearchControl.IsValidQuery(queryString);
		}

		public FindQuery CreateQueryFromString(String queryString)
		{
			// The second argument is always true from this entry point.
			return _pelnerixSearchControl.CreateQueryFromString(queryString, true);
		}

		public Boolean IsComplexQuery(String query)
		{
			return _pelnerixSearchControl.IsComplexQuery(query);
		}

		public FindQuery CreateQueryForDll(FindQuery query, UGController.TimeZones timeZone)
		{
			return _pelnerixSearchControl.CreateQueryForDll(query, timeZone);
		}

		#endregion
	}

	public class SearchItemInfo
	{
		public int Range;
		public SearchResultInfo ObjInfo;

		// Уникальный ключ (подготовка для понимания дублей в рамках одной области поиска)
		public int ItemId
		{
			get
			{
				// Hex digits of Id, SubId and RootId are joined with no separator and the string
				// is hashed. Id 1, SubId 0x23, RootId 4 and Id 0x12, SubId 3, RootId 4 both give
				// "1234", so they get the same ItemId. A null ObjInfo throws.
				return $"{ObjInfo.Id:X}{ObjInfo.SubId:X}{ObjInfo.RootId:X}"
					.GetHashCode();
			}
		}
	}

	public class SearchItemFullInfo
	{
		public int Range;
		public ItemInfo ItemInfo;
	}

	public class WaitSearchItemFullInfo
	{
		public int Range;
		public ItemInfo ItemInfo;
	}

	class AddSearchItemToNodeMapArgs
	{
		public readonly int WorkspaceId;
		public readonly DataId NodeId;
		public readonly ObjId ItemId;

		public AddSearchItemToNodeMapArgs(int workspaceId, DataId nodeId, ObjId itemId)
		{
			WorkspaceId = workspaceId;
			NodeId = nodeId;
			ItemId = itemId;
		}
	}

	/// <summary>
	/// Mutable state for one search run, from start until it completes or is cancelled.
	/// </summary>
	public class SearchProperties
	{
		public enum SearchStatuses
		{ InProgress, Completed, Cancelled }

		public int SearchId {get; private set; }
		public FindQuery Query { get; private set; }
		public IndexTask IndexTask { get; private set; }
		public bool RealtimeIndexFinished { get; set; }
		public bool BreakFlag = false;
		public int TotalFound { get; set; }
		public bool IsScopeUserDefined { get; private set; }
		public List<UGTreeNode> SearchInNodes { get; private set; } 
		/// <summary>
		/// Starts at -1, below any real found count.
		/// </summary>
		public int PreviousFoundCnt = -1;
		
		//статус состояния поиска
		public SearchProperties.SearchStatuses Status { get; set; }

		public string Error { get; set; }

		public List<ObjectInfo> MissedItems { get; private set; }

		/// <summary>
		/// Status starts as InProgress and MissedItems starts empty. searchInNodes is copied into a
		/// new list, so later changes to the caller's collection do not reach it. A null collection
		/// throws ArgumentNullException.
		/// </summary>
		public SearchProperties(int searchId, FindQuery query, IndexTask indexTask, bool realtimeIndexFinished, bool isScopeUserDefined, ICollection<UGTreeNode> searchInNodes)
		{
			SearchId = searchId;
			Query = query;
			IndexTask = indexTask;
			RealtimeIndexFinished = realtimeIndexFinished;
			Status = SearchStatuses.InProgress;
			IsScopeUserDefined = isScopeUserDefined;
			SearchInNodes = new List<UGTreeNode>(searchInNodes);
			MissedItems = new List<ObjectInfo>();
		}
	}

	internal class AdvancedSearchShowProps
	{
		public readonly Point Location;
		public readonly Size Size;
		public readonly bool IsContext;
		public object SpecificSearchId;

		/// <summary>
		/// SpecificSearchId stays null with this overload; the four-argument overload sets it.
		/// </summary>
		public AdvancedSearchShowProps(Point location, Size size, bool isContext)
		{
			Location = location;
			Size = size;
			IsContext = isContext;
		}

		public AdvancedSearchShowProps(Point location, Size size, bool isContext, object searchId)
		{
			Location = location;
			Size = size;
			IsContext = isContext;
			SpecificSearchId = searchId;
		}
	}

	internal class AdvancedSearchForm : Form
	{
		/// <summary>
		/// Returning true lets the form appear without taking focus from the active window.
		/// </summary>
		protected override bool ShowWithoutActivation { get { return true; } }
	}

	class SetSelectedNodesParams
	{
		public readonly bool SaveCurrentSelection;
		public readonly List<UGTreeNode> SelectedNodes;

		/// <summary>
		/// The list reference is kept as given, so later changes by the caller show through.
		/// </summary>
		public SetSelectedNodesParams(bool saveCurrentSelection, List<UGTreeNode> selectedNodes)
		{
			SaveCurrentSelection = saveCurrentSelection;
			SelectedNodes = selectedNodes;
		}
	}
}
