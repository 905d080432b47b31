using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AsyncClient.DataTypes.Enums;
using AsyncClient.SearchSystem;
using LordaRio.ServiceClasses;
using ORDllWrapper;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// The client of a recovery engine library: runs the UI's requests on a worker thread and answers
    /// through the host's callbacks. The engine speaks a small C API of UTF-16 texts (stubs/native/engine/README.md).
    /// </summary>
    public class UGClient
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate IntPtr EngOpenDeleg(string path, out IntPtr error);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate IntPtr EngQueryDeleg(IntPtr db, string request, ProgressDeleg progress);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate void ProgressDeleg(string action, int percent);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void EngHandleDeleg(IntPtr handle);

        private static readonly Dictionary<string, ViewMode> Views = new Dictionary<string, ViewMode>
        {
            { "html", ViewMode.Html }, { "text", ViewMode.Property }, { "rtf", ViewMode.RTFa }, { "table", ViewMode.Table },
            { "attachments", ViewMode.Attachment }, { "fileprop", ViewMode.BODY_FILEPROP }, { "hex", ViewMode.Hex }, { "image", ViewMode.Image }
        };

        private readonly IClientHost _host;
        private readonly object _sync = new object();
        private readonly object _handle = new object(); // the database handle's lifetime: a cancel comes from other threads, outside _sync
        private readonly BlockingCollection<Action> _jobs = new BlockingCollection<Action>();
        private readonly Dictionary<ulong, int> _pages = new Dictionary<ulong, int>();
        private Thread _worker;
        private IntPtr _lib;
        private IntPtr _db;
        private EngOpenDeleg _open;
        private EngQueryDeleg _query;
        private EngHandleDeleg _cancel, _close, _free;
        private ProgressDeleg _progress;
        private string _rootName;
        private string _workDir = Path.GetTempPath();

        public UGClient(IClientHost host, string dllName)
        {
            _host = host;
            _progress = (action, percent) => _host.OnProgressExChanged(new ProgressEx { Action = action, Percent = percent });
            Open(dllName);
        }

        public bool IsConnected { get; private set; }

        public Stream InputStream { get; set; }

        #region Engine

        public void Open(string dllName)
        {
            Close();
            lock (_sync)
            {
                if (_lib != IntPtr.Zero)
                    DllImports.FreeLibrary(_lib);
                _lib = string.IsNullOrEmpty(dllName) ? IntPtr.Zero : DllImports.LoadLibrary(dllName);
                _open = Export<EngOpenDeleg>("EngOpen");
                _query = Export<EngQueryDeleg>("EngQuery");
                _cancel = Export<EngHandleDeleg>("EngCancel");
                _close = Export<EngHandleDeleg>("EngClose");
                _free = Export<EngHandleDeleg>("EngFree");
            }
        }

        private T Export<T>(string name) where T : class
        {
            IntPtr proc = _lib == IntPtr.Zero ? IntPtr.Zero : DllImports.GetProcAddress(_lib, name);
            return proc == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer(proc, typeof(T)) as T;
        }

        public bool Connect()
        {
            IsConnected = _query != null;
            return IsConnected;
        }

        public void Close()
        {
            IsConnected = false;
            Action dropped;
            while (_jobs.TryTake(out dropped))
            {
            }
            CancelEngine();
            lock (_sync)
            lock (_handle)
            {
                if (_db != IntPtr.Zero)
                    _close(_db);
                _db = IntPtr.Zero;
                _pages.Clear();
            }
        }

        private void CancelEngine()
        {
            lock (_handle)
                if (_db != IntPtr.Zero)
                    _cancel(_db);
        }

        public void Cancel(bool stopParse, bool stopRecover)
        {
            CancelEngine();
            Action dropped;
            while (stopParse && _jobs.TryTake(out dropped))
            {
            }
            Enqueue(() =>
            {
                Query("resume");
                _host.OnCancelFinished(stopParse, stopRecover);
            });
        }

        private void Enqueue(Action job)
        {
            lock (_jobs)
            {
                if (_worker == null)
                {
                    _worker = new Thread(Work) { Name = "UGClient", IsBackground = true };
                    _worker.SetApartmentState(ApartmentState.STA);
                    _worker.Start();
                }
            }
            _jobs.Add(job);
        }

        private void Work()
        {
            foreach (Action job in _jobs.GetConsumingEnumerable())
            {
                try
                {
                    job();
                }
                catch (Exception ex)
                {
                    Logger.Log(LogType.Error, "[UGClient]" + ex.Message + " " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sends one request (TAB-separated, escaped fields; null is "\N") and splits the answer into lines of fields.
        /// </summary>
        private List<string[]> Query(params object[] fields)
        {
            string request = string.Join("\t", fields.Select(f => f == null ? "\\N" : Escape(Convert.ToString(f, CultureInfo.InvariantCulture))));
            string answer;
            lock (_sync)
            {
                if (_query == null)
                    return new List<string[]>();
                IntPtr text = _query(_db, request, _progress);
                answer = Marshal.PtrToStringUni(text);
                _free(text);
            }
            return answer.Split('\n').Where(l => l.Length > 0)
                .Select(l => l.Split('\t').Select(f => Regex.Replace(f, @"\\(.)", m => m.Value[1] == 't' ? "\t" : m.Value[1] == 'n' ? "\n" : m.Value[1] == 'r' ? "\r" : m.Groups[1].Value)).ToArray())
                .ToList();
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private string Text(params object[] request)
        {
            return Query(request).Where(f => f[0] == "text").Select(f => f[1]).FirstOrDefault();
        }

        private void Notify(NotifyCode code, string description = null)
        {
            _host.OnGotNotify(new Notify { Code = code, Description = description });
        }

        #endregion

        #region Answers

        private static ObjId Id(string id, string parent, string type)
        {
            return new ObjId { Id = ulong.Parse(id), Type = uint.Parse(type), Parent = new BaseId { Id = ulong.Parse(parent) } };
        }

        private static NodeInfo ToNode(string[] f)
        {
            var node = new NodeInfo
            {
                Name = f[7],
                Type = uint.Parse(f[3]),
                IconId = int.Parse(f[4]),
                ListMode = f[5] == "1" ? ListMode.SqueezList : ListMode.None,
                CountType = f[5] == "1" && f[3] != "264" ? SubView.Objects : SubView.None,   // the tree asks a folder or table for its counts
                ObjectsCount = f[5] == "1" && f[3] != "264" ? -1 : int.Parse(f[6]),
                ObjectSource = ObjectSourcesTypes.OstMain
            };
            node.Description.obj_id = Id(f[1], f[2], f[3]);
            return node;
        }

        private static ItemInfo ToItem(string[] f)
        {
            var item = new ItemInfo { Name = f[4], ObjectSource = ObjectSourcesTypes.OstMain };
            item.Description.obj_id = Id(f[1], f[2], f[3]);
            for (int k = 5; k + 2 < f.Length; k += 3)
            {
                var field = new Field { Name = f[k + 1], Text = f[k + 2], Type = (int)FieldType.Text };
                DateTime time;
                double digit;
                if (f[k] == "m" && DateTime.TryParse(field.Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    field.Time = time;
                    field.Type |= (int)FieldType.Time;
                }
                if (f[k] == "i")
                {
                    field.Icon = int.Parse(field.Text);
                    field.Text = string.Empty;
                    field.Type = (int)FieldType.Icon;
                }
                if (f[k] == "d" && double.TryParse(field.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out digit))
                {
                    field.Digit = (int)digit;
                    field.Type |= (int)FieldType.Digit;
                }
                field.ColumnMask.Add(field.HasIcon ? (int)FieldType.Icon : field.HasTime ? (int)FieldType.Time : (field.Type & (int)FieldType.Digit) != 0 ? (int)FieldType.Digit : (int)FieldType.Text);
                item.Data.Add(field);
            }
            return item;
        }

        private static DataInfo ToData(ObjId obj, List<string[]> lines)
        {
            var data = new DataInfo { ObjectSource = ObjectSourcesTypes.OstMain };
            data.Description.obj_id = obj;
            Data view = null;
            foreach (string[] f in lines)
            {
                if (f[0] == "view")
                {
                    string value = f.Length > 3 ? f[3] : "";
                    view = new Data { Caption = f[2], Type = Views[f[1]], StringValue = value };
                    if (f[1] == "table")
                        view.Table.Columns.AddRange(f.Skip(3));
                    else if (f[1] == "text")
                        view.ByteValue = Encoding.Unicode.GetBytes(value);
                    else if (f[1] == "rtf")
                        view.StringValue = Convert.ToBase64String(Encoding.ASCII.GetBytes(value));
                    else if (f[1] == "hex")
                    {
                        view.ByteValue = Convert.FromBase64String(value);
                        view.StringValue = "";
                    }
                    data.Views.Add(view);
                }
                else if (f[0] == "row" && view != null)
                    view.Table.Data.Add(f.Skip(1).ToList());
                else if (f[0] == "file" && view != null)
                {
                    byte[] body = Convert.FromBase64String(f[2]);
                    view.Files.Add(new FileInfo { Name = f[1], Body = body, Size = body.Length, Icon = IconID.IDI_FILE });
                }
            }
            return data;
        }

        private List<NodeInfo> Nodes(params object[] request)
        {
            return Query(request).Where(f => f[0] == "node").Select(ToNode).ToList();
        }

        private void SendNodes(List<NodeInfo> nodes)
        {
            if (nodes.Count > 0)
                _host.OnGotNodes(nodes);
            foreach (NodeInfo node in nodes)
                _host.OnGotNode(node);
        }

        private int Count(string command, ObjId obj)
        {
            return Query(command, obj.Id).Where(f => f[0] == "count").Select(f => int.Parse(f[1])).FirstOrDefault();
        }

        private static object[] Fields(FindQuery query, params object[] head)
        {
            return head.Concat(query.FindFields.SelectMany(f => new object[] { f.FieldName, f.FindString })).ToArray();
        }

        internal List<SearchResultInfo> Search(FindQuery query)
        {
            string scopes = string.Join(",", query.FindIn.Select(i => i.Id.ToString(CultureInfo.InvariantCulture)));
            return Query(Fields(query, "search", query.FindWholeWords ? 1 : 0, scopes)).Where(f => f[0] == "hit")
                .Select(f => new SearchResultInfo { Id = ulong.Parse(f[1]), Type = 16, Parent = new BaseId { Id = ulong.Parse(f[2]) } }).ToList();
        }

        #endregion

        #region Commands

        public void Init(Init init)
        {
            Enqueue(() =>
            {
                string error = OpenDatabase(init);
                if (error != null)
                {
                    Notify(NotifyCode.INDEX_RESTORE, error); // the console's branch for a database it cannot recover
                    var version = new InitParam { Key = "Version", Value = "NotEdb" }; // the console's demo check waits for the version
                    _host.OnGotParams(new ParamList { Params = { version } });
                    var form = new UserForm { FormRole = GlobalConstants.ROLE_ERROR };
                    form.Controls.Add(new Control { Type = ControlType.Label, Text = error });
                    form.Controls.Add(new Control { Type = ControlType.Button, Text = "OK", DefaultButton = true });
                    _host.OnShowFormGot(form, false, null);
                    Notify(NotifyCode.OpenFailed, error);
                    return;
                }
                foreach (InitParam param in init.InitParams)
                    Query("option", param.Key, param.Value);
                if (Query("deleted").Any(f => f[0] == "count" && f[1] != "0" && f[2] == "1"))
                    _host.OnShowFormGot(RecoverySettingsForm(), false, null);
                Notify(NotifyCode.PARSE_STARTED, init.Fname);
                NodeInfo root = Nodes("root").First();
                root.Name = _rootName ?? root.Name;
                _host.OnGotTreeRoot(root, init.Fname);
                _host.OnProgressChanged(new Progress { Action = root.Name, Percent = 100 });
                SendNodes(Nodes("sublayer", root.Description.Id));
                _host.OnGotRootLayer();
                Notify(NotifyCode.PARSE_ENDED);
                Notify(NotifyCode.SC_NEED_ENABLE_MENUS);
                Notify(NotifyCode.DB_OPENED);
                Notify(NotifyCode.Initialized);
            });
        }

        private string OpenDatabase(Init init)
        {
            if (_open == null)
                return "The recovery engine is not loaded.";
            string path = init.Fname;
            _workDir = Directory.Exists(init.WorkDir) ? init.WorkDir : Path.GetTempPath();
            if (path == ":stream:" && InputStream != null)
            {
                path = Path.Combine(_workDir, "input.stream");
                using (FileStream file = File.Create(path))
                    InputStream.CopyTo(file);
            }
            IntPtr error;
            lock (_sync)
            lock (_handle)
            {
                if (_db != IntPtr.Zero)
                    _close(_db);
                _pages.Clear();
                _db = _open(path, out error);
            }
            if (_db != IntPtr.Zero)
                return null;
            string text = Marshal.PtrToStringUni(error);
            _free(error);
            return text;
        }

        public void GetTreeRoot(string displayName)
        {
            _rootName = string.IsNullOrEmpty(displayName) ? null : displayName;
        }

        public List<string> GetFileExtensions()
        {
            return (Text("extensions") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public ProductFeatures GetProductFeature()
        {
            string[] f = Query("features").FirstOrDefault(l => l[0] == "features");
            return f == null ? new ProductFeatures() : new ProductFeatures { OpenFile = f[1] == "1", SaveFile = f[2] == "1", SavePartition = f[3] == "1" };
        }

        public List<int> GetIconList()
        {
            return Query("icons").Where(f => f[0] == "icon").Select(f => int.Parse(f[1])).ToList();
        }

        // The stand-in engine has no partitions, keeps no filter, shows no forms but its open error and names nothing by language.
        public void GetPartitions(ref TableEx table)
        {
            table = new TableEx();
        }

        public void SetFilter(ulong filter)
        {
        }

        public void SendFormCommand(int command, UserForm form)
        {
            if (form.IdDialog == RecoverySettingsDialog && command == ApplySettings)
                Query("option", "search_deleted", form.Controls[0].IsCheck ? "true" : "false");
        }

        private const uint RecoverySettingsDialog = 2;
        private const int ApplySettings = 1;

        /// <summary>
        /// The SQL engine's recovery settings, asked at the open of a database that holds deleted records (CustomSettingsForm):
        /// search deleted records, fix computed columns, backup file, log file, private key, password, Cancel, OK.
        /// </summary>
        private static UserForm RecoverySettingsForm()
        {
            var form = new UserForm { IdDialog = RecoverySettingsDialog };
            for (int k = 0; k < 6; k++)
                form.Controls.Add(new Control { Type = ControlType.Label, Text = string.Empty });
            form.Controls.Add(new Control { Type = ControlType.Button, Text = "Cancel" });
            form.Controls.Add(new Control { Type = ControlType.Button, Text = "OK", Cmd = ApplySettings, DefaultButton = true });
            return form;
        }

        public void LanguageChanged(ObjId obj)
        {
        }

        /// <summary>
        /// The item XML of a message, of each message of a folder, a mailbox's GUID or the root's mailbox GUIDs (for export into Exchange).
        /// </summary>
        public void GetItemXMLData(ObjId obj)
        {
            Enqueue(() =>
            {
                foreach (string[] f in Query("xml", obj.Id).Where(l => l[0] == "xml"))
                    _host.OnGotItemXmlData(Id(f[1], f[2], f[3]), f[4]);
            });
        }

        public void GetSubLayer(ObjId obj)
        {
            Enqueue(() =>
            {
                SendNodes(Nodes("sublayer", obj.Id));
                _host.OnGotSubLayer(obj);
            });
        }

        public void GetSubCnt(ObjId obj)
        {
            Enqueue(() => _host.OnGotSubCnt(obj, Count("subcount", obj)));
        }

        public void GetItemsCnt(ObjId obj)
        {
            Enqueue(() => _host.OnGotItemsCnt(obj, Count("itemcount", obj)));
        }

        public void GetItems(ObjId obj)
        {
            Enqueue(() =>
            {
                foreach (string[] f in Query("items", obj.Id).Where(l => l[0] == "item"))
                    _host.OnGotItem(ToItem(f));
                _host.OnReadedItems(obj);
            });
        }

        public void GetItemsFirstPage(ObjId obj)
        {
            GetPage(obj, p => 1);
        }

        public void GetItemsNextPage(ObjId obj)
        {
            GetPage(obj, p => p + 1);
        }

        public void GetItemsPrevPage(ObjId obj)
        {
            GetPage(obj, p => Math.Max(1, p - 1));
        }

        public void GetItemsLastPage(ObjId obj)
        {
            GetPage(obj, p => 0);
        }

        private void GetPage(ObjId obj, Func<int, int> page)
        {
            Enqueue(() =>
            {
                int current;
                lock (_sync)
                    _pages.TryGetValue(obj.Id, out current);
                List<string[]> answer = Query("page", obj.Id, page(current), _host.ItemsOnPage);
                string[] head = answer.FirstOrDefault(f => f[0] == "page");
                if (head == null)
                    return;
                lock (_sync)
                    _pages[obj.Id] = int.Parse(head[1]);
                foreach (string[] f in answer.Where(l => l[0] == "item"))
                    _host.OnGotItem(ToItem(f));
                _host.OnReadedItemsPage(new ItemPage
                {
                    Id = obj,
                    PageNum = uint.Parse(head[1]),
                    HavePrev = head[2] == "1",
                    HaveNext = head[3] == "1",
                    ItemsQnt = uint.Parse(head[4]),
                    ObjectSource = ObjectSourcesTypes.OstMain
                });
            });
        }

        public void GetSearchItem(ObjId obj)
        {
            Enqueue(() =>
            {
                string[] f = Query("item", obj.Id).FirstOrDefault(l => l[0] == "item");
                if (f != null)
                    _host.OnGotSearchItem(ToItem(f));
            });
        }

        public void GetHierarchy(ObjId obj)
        {
            Enqueue(() =>
            {
                List<string[]> answer = Query("hierarchy", obj.Id);
                string path = answer.Where(f => f[0] == "path").Select(f => f[1]).FirstOrDefault() ?? "";
                _host.OnGotHierarchy(obj, path, answer.Where(f => f[0] == "node").Select(ToNode).ToList());
            });
        }

        public void GetDataNode(ObjId obj)
        {
            Enqueue(() => _host.OnGotDataNode(obj, ToData(obj, Query("data", obj.Id, _workDir))));
        }

        public void GetDataItem(ObjId obj)
        {
            Enqueue(() => _host.OnGotDataItem(obj, ToData(obj, Query("data", obj.Id, _workDir))));
        }

        public void GetHighlightedWords(FindQuery query)
        {
            if (query.FindIn.Count == 0)
                return;
            Enqueue(() =>
            {
                var words = new HighlightedWords();
                var parts = new Dictionary<string, KeyValuePair<List<string>, int>>
                {
                    { "body", new KeyValuePair<List<string>, int>(words.FoundInBody, 0x1) },
                    { "subject", new KeyValuePair<List<string>, int>(words.FoundInSubject, 0x2) },
                    { "attach", new KeyValuePair<List<string>, int>(words.FoundInAttachName, 0x10) },
                    { "from", new KeyValuePair<List<string>, int>(words.FoundInFrom, 0x20) },
                    { "to", new KeyValuePair<List<string>, int>(words.FoundInTo, 0x40) },
                    { "cc", new KeyValuePair<List<string>, int>(words.FoundInCc, 0x100) }
                };
                foreach (string[] f in Query(Fields(query, "highlight", query.FindIn[0].Id, query.FindWholeWords ? 1 : 0)).Where(l => l[0] == "words"))
                {
                    parts[f[1]].Key.Add(f[2]);
                    words.ResultsFoundIn |= parts[f[1]].Value;
                }
                _host.OnGotHighlightedWords(query, words);
            });
        }

        public void StartSearch()
        {
            Enqueue(() => _host.OnStartedSearch(new ClientSearcher(this)));
        }

        public void EndSearch()
        {
            Enqueue(() => _host.OnEndedSearch());
        }

        /// <summary>
        /// The stand-in engine searches the database itself, so there is no index to build.
        /// </summary>
        public void StartRealtimeIndex(IndexTask task)
        {
            Enqueue(() => _host.OnRealtimeIndexEnded(task));
        }

        public void GetParams(ParamList paramList)
        {
            Enqueue(() =>
            {
                foreach (InitParam param in paramList.Params)
                    param.Value = Text("param", param.Key, param.Value) ?? param.Value;
                _host.OnGotParams(paramList);
            });
        }

        public void StartSqlSearch(SqlSearchRequest search)
        {
            Enqueue(() =>
            {
                var request = new List<object> { "sqlsearch", search.Id.Id, search.SqlRequestId };
                for (int group = 0; group < search.SqlSearchCriterions.Count; group++)
                    foreach (mSqlSearchCriterion c in search.SqlSearchCriterions[group].Criterions)
                        request.AddRange(new object[] { group, c.fieldId, c.condition, c.value });
                List<NodeInfo> nodes = Nodes(request.ToArray());
                foreach (NodeInfo node in nodes)
                    node.SearchId = search.SqlRequestId;
                _host.OnGotNodes(nodes);
            });
        }

        public void GetInjectionData(InjectionData data)
        {
            Enqueue(() =>
            {
                ulong start = data.InjectionId == null ? 0 : data.InjectionId.Id;
                List<string[]> answer = Query("rows", data.Id.Id, start, data.Size);
                string[] rows = answer.FirstOrDefault(f => f[0] == "rows");
                string[] small = answer.FirstOrDefault(f => f[0] == "toosmall");
                var result = new InjectionData(data.Id, data.InjectionId, data.Size, data.Buffer);
                if (small != null)
                {
                    result.NotEnoughMemory = true;
                    result.Size = uint.Parse(small[1]);
                }
                else if (rows != null)
                {
                    byte[] text = Encoding.Unicode.GetBytes(rows[4]);
                    Marshal.Copy(text, 0, data.Buffer, text.Length);
                    Marshal.Copy(new byte[data.Size - text.Length], 0, data.Buffer + text.Length, (int)data.Size - text.Length);
                    result.InjectionId = new ObjId { Id = ulong.Parse(rows[1]) };
                    result.ItemsCount = uint.Parse(rows[2]);
                    result.HaveNext = rows[3] == "1";
                }
                _host.OnGotInjectionData(result);
            });
        }

        public void GetCreationScript(ObjId obj)
        {
            Enqueue(() => _host.OnGotCreationScript(obj, Text("script", obj.Id) ?? ""));
        }

        /// <summary>
        /// Saves the checked items into the folder (or file) Fname; the last byte of Additional is the PST encoding, 1 = ANSI.
        /// </summary>
        public void Recover(Recover recover)
        {
            Enqueue(() =>
            {
                Notify(NotifyCode.EXPORT_STARTED);
                bool ansi = recover.Additional != null && recover.Additional.Length > 0 && recover.Additional[recover.Additional.Length - 1] == 1;
                string[] f = Query("save", recover.Fname, ansi ? 1 : 0, string.Join(",", recover.Items.Select(i => i.Id)),
                    string.Join(",", (recover.ExcludeItems ?? new List<ObjId>()).Select(i => i.Id))).FirstOrDefault();
                if (f == null || f[0] == "error")
                    Notify(NotifyCode.SaveFailed, f == null ? "No database is open." : f[1]);
                else if (f[0] == "saved")
                    Notify(NotifyCode.RecoverEnd, f[1]);
                _host.OnRecoverFinished();
            });
        }

        #endregion
    }
}
