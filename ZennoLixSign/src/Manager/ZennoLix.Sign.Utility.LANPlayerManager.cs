/*
 * Keeps a registry of network signage players found by UPnP discovery, by probing an address the
 * user typed, or from saved history files, and runs per-player jobs against them: locate, export,
 * configure, upgrade and WAN setup. Public calls and the monitor threads create PlayerJob objects
 * through _newjob, which checks permissions and puts each job on a pending queue. The job monitor
 * thread moves at most one permitted job per cycle to the executing queue, where _execute_job
 * fills it with Task steps and starts its thread. Each job runs its steps in _execute, expanding
 * some steps into further steps as it goes. Results come back through events that update the
 * shared LANPlayerStatus map and raise the manager's change events; Startup must run before any
 * job can be queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using ZennoLix.Adapi;
using ZennoLix.Adapi.Smil;
using ZennoLix.Adapi20.Console;
using ZennoLix.Device;
using ZennoLix.Localization;
using ZennoLix.Net;
using ZennoLix.Panda;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Utility;
using ZennoLix.Utility;
using ZennoLix.Weblib;
using ICSharpCode.SharpZipLib.Zip;
namespace ZennoLix.Sign.Manager
{
	/// <summary>
	/// Single shared instance, reached through GetInstance. Two ReaderWriterLocks guard the pending
	/// and the executing job lists. The status map is a concurrent dictionary, but its
	/// LANPlayerStatus values are changed in place by callbacks that run on job threads.
	/// </summary>
	public sealed class LANPlayerManager
	{
		public delegate void LANPlayerStatusChangeEventHandler(object sender, LANPlayerStatusChangeEventArgs args);
		public delegate void PlayerJobStatusChangeHandler(object sender, LANPlayerJobStatusEventArgs args);
		public delegate void PlayerCountExceedWarningHandler(string warning);
		/// <summary>
		/// Step kinds a PlayerJob executes. StopOfStopThen and the two RollCall kinds make no
		/// device change of their own; they expand into further steps that are inserted right after
		/// them.
		/// </summary>
		private enum TaskType
		{
			GetSettings,
			SyncTimeUtc,
			ChangePassword,
			Locate,
			Upload,
			Delete,
			Play,
			PlayCustom,
			Stop,
			Reboot,
			Upgrade,
			Config,
			Wait,
			SetWAN,
			GetSystemInfo,
			PreAction,
			StopOfStopThen,
			RollCall_StopThen,
			RollCall_PlayAnd,
			PostAction
		}
		/// <summary>
		/// Immutable step made of a kind and an untyped argument whose shape depends on the kind.
		/// The factory methods fix that shape, and _execute casts Argument back with the same
		/// layout, so a factory and its branch in _execute must change together.
		/// </summary>
		private sealed class Task
		{
			private LANPlayerManager.TaskType m_Type;
			private object m_Argument;
			public LANPlayerManager.TaskType Type
			{
				get
				{
					return this.m_Type;
				}
			}
			public object Argument
			{
				get
				{
					return this.m_Argument;
				}
			}
			private Task(LANPlayerManager.TaskType type, object argument)
			{
				this.m_Type = type;
				this.m_Argument = argument;
			}
			public override string ToString()
			{
				return this.m_Type.ToString();
			}
			/// <summary>
			/// Argument is object[4]: local source path, target DeviceFile, retries left, resume
			/// flag. A failed upload with retries left inserts another Upload with retry - 1, so
			/// retry 3 allows up to four attempts within one pass.
			/// </summary>
			public static LANPlayerManager.Task CreateUpload(string source, DeviceFile target, int retry, bool resume)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Upload, new object[]
				{
					source,
					target,
					retry,
					resume
				});
			}
			/// <summary>
			/// An empty array is accepted; _execute then logs in and out without calling
			/// DeleteFiles.
			/// </summary>
			public static LANPlayerManager.Task CreateDelete(DeviceFile[] files)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Delete, files);
			}
			public static LANPlayerManager.Task CreateStop()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Stop, null);
			}
			public static LANPlayerManager.Task CreateGetSystemInfo()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.GetSystemInfo, null);
			}
			public static LANPlayerManager.Task CreateSetWAN()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.SetWAN, null);
			}
			public static LANPlayerManager.Task CreatePlay()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Play, null);
			}
			/// <summary>
			/// Argument is object[2]: the device file to play and a background flag, which only the
			/// Xmp2 path passes to the device.
			/// </summary>
			public static LANPlayerManager.Task CreatePlayCunstom(DeviceFile file, bool background)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.PlayCustom, new object[]
				{
					file,
					background
				});
			}
			public static LANPlayerManager.Task CreateLocate()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Locate, null);
			}
			public static LANPlayerManager.Task CreateGetSettings()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.GetSettings, null);
			}
			/// <summary>
			/// Argument is object[3]: wait budget in seconds (clamped to 30..600 when run), whether
			/// to send a reboot command first, and the host expected after the reboot. A host
			/// different from the job's current one is reported through the address event.
			/// </summary>
			public static LANPlayerManager.Task CreateReboot(int seconds, bool force, string newip)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Reboot, new object[]
				{
					seconds,
					force,
					newip
				});
			}
			public static LANPlayerManager.Task CreateConfig(Dictionary<string, string> nameValue)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Config, nameValue);
			}
			public static LANPlayerManager.Task CreateUpgrade(string firmware)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Upgrade, firmware);
			}
			/// <summary>
			/// The wait is checked between 500 ms sleeps, so the real pause rounds up to the next
			/// half second and can end early on abort.
			/// </summary>
			public static LANPlayerManager.Task CreateWait(int milliseconds)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.Wait, milliseconds);
			}
			public static LANPlayerManager.Task CreatePreAction()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.PreAction, null);
			}
			/// <summary>
			/// With an empty syncing map the expansion yields only a Stop, plus a 5 s Wait on
			/// Adapi20Console players.
			/// </summary>
			public static LANPlayerManager.Task CreateStopOfStopThen()
			{
				return LANPlayerManager.Task.CreateStopOfStopThen(new Dictionary<string, DeviceFile>());
			}
			public static LANPlayerManager.Task CreateStopOfStopThen(Dictionary<string, DeviceFile> contents_of_syncing)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.StopOfStopThen, contents_of_syncing);
			}
			/// <summary>
			/// Both roll-call kinds take a map from local path to device file that the player
			/// should mirror. They differ only in whether deletions run before the uploads and Play
			/// or after them.
			/// </summary>
			public static LANPlayerManager.Task CreateRollCallStopThen(Dictionary<string, DeviceFile> contents_to_sync)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.RollCall_StopThen, contents_to_sync);
			}
			public static LANPlayerManager.Task CreateRollCallPlayAnd(Dictionary<string, DeviceFile> contents_to_sync)
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.RollCall_PlayAnd, contents_to_sync);
			}
			public static LANPlayerManager.Task CreatePostAction()
			{
				return new LANPlayerManager.Task(LANPlayerManager.TaskType.PostAction, null);
			}
		}
		/// <summary>
		/// One job for one player. When the job is created it snapshots the player's address, API,
		/// family, firmware version and password, so later edits to the status do not reach a job
		/// already queued. It runs on its own thread and reports back to the manager only through
		/// its events.
		/// </summary>
		private sealed class PlayerJob
		{
			public delegate void UpdatePlayerOnlineStateEventHandler(Guid player, OnlineState state);
			public delegate void UpdatePlayerJobStateEventHandler(LANPlayerManager.PlayerJob job, string message);
			public delegate void UpdatePlayerSystemInfoEventHandler(Guid playerID, PlayerSystemInfo info);
			public delegate void UpdatePlayerJobProgressEventHandler(LANPlayerManager.PlayerJob job, int percentage);
			public delegate void UpdatePlayerJobLogEventHandler(LANPlayerManager.PlayerJob job, string message);
			public delegate void UpdatePlayerSettingsEventHandler(LANPlayerManager.PlayerJob sender, PlayerSettingEventArgs args);
			public delegate void UpdatePlayerPasswordEventHandler(Guid player, string password);
			public delegate void UpdatePlayerAddressEventHandler(Guid player, string host, int port);
			private JobType m_Type;
			private object m_Argument;
			/// <summary>
			/// Working list for the current pass. It is rebuilt from m_originTaskList at the start
			/// of every pass, so steps inserted by expansions or upload retries never carry over
			/// into the next pass.
			/// </summary>
			private List<LANPlayerManager.Task> m_TaskList = new List<LANPlayerManager.Task>();
			/// <summary>
			/// Steps added through AddTask before ExecuteAsync; this list does not change while the
			/// job runs.
			/// </summary>
			private List<LANPlayerManager.Task> m_originTaskList = new List<LANPlayerManager.Task>();
			/// <summary>
			/// Goes from Pending to Executing in ExecuteAsync and ends as Completed, Failed or
			/// Canceled. The job monitor reads it from its own thread to decide when to drop the
			/// job.
			/// </summary>
			private JobState m_ExecuteState = JobState.Pending;
			/// <summary>
			/// Set by Abort or Cancel and checked between steps and inside every wait loop. Nothing
			/// clears it again.
			/// </summary>
			private bool m_Abort;
			private Thread m_ExecutingThread;
			public event LANPlayerManager.PlayerJob.UpdatePlayerOnlineStateEventHandler UpdatePlayerOnlineStateEvent;
			public event LANPlayerManager.PlayerJob.UpdatePlayerJobStateEventHandler UpdatePlayerJobStateEvent;
			public event LANPlayerManager.PlayerJob.UpdatePlayerSystemInfoEventHandler PlayerSystemInfoUpdated;
			public event LANPlayerManager.PlayerJob.UpdatePlayerJobProgressEventHandler UpdatePlayerJobProgressEvent;
			public event LANPlayerManager.PlayerJob.UpdatePlayerJobLogEventHandler UpdatePlayerJobLogEvent;
			public event LANPlayerManager.PlayerJob.UpdatePlayerSettingsEventHandler PlayerSettingUpdated;
			public event LANPlayerManager.PlayerJob.UpdatePlayerPasswordEventHandler UpdatePlayerPasswordEvent;
			public event LANPlayerManager.PlayerJob.UpdatePlayerAddressEventHandler UpdatePlayerAddressEvent;
			public JobType Type
			{
				get
				{
					return this.m_Type;
				}
			}
			public Guid PlayerUuid
			{
				get
				{
					return this._playerID;
				}
			}
			public object Argument
			{
				get
				{
					return this.m_Argument;
				}
			}
			public JobState State
			{
				get
				{
					return this.m_ExecuteState;
				}
			}
			/// <summary>
			/// True only while the executing thread exists and is running; false before
			/// ExecuteAsync and after the thread ends.
			/// </summary>
			public bool ThreadAlive
			{
				get
				{
					return this.m_ExecutingThread != null && this.m_ExecutingThread.IsAlive;
				}
			}
			/// <summary>
			/// Snapshot fields filled once by the constructor; the initializers are replaced there.
			/// </summary>
			private Guid _playerID = Guid.Empty;
			private string _firmwareVersion = string.Empty;
			private string _password = string.Empty;
			private string _host = string.Empty;
			private int _port = 80;
			private DeviceType _deviceType = DeviceType.DSign;
			private DeviceApi _api = DeviceApi.Unknown;
			private DeviceHardwareFamily _family = DeviceHardwareFamily.Noah_Normal;
			public PlayerJob(JobType type, Guid playerID, DeviceType devType, DeviceApi api, DeviceHardwareFamily family, string firmwareVersion, string host, int port, string password, object argument)
			{
				this.m_Type = type;
				this._playerID = playerID;
				this._deviceType = devType;
				this._api = api;
				this._family = family;
				this._firmwareVersion = firmwareVersion;
				this._host = host;
				this._port = port;
				this._password = password;
				this.m_Argument = argument;
			}
			/// <summary>
			/// Only adds to the origin list; a step added while a pass is running is first seen by
			/// the next pass.
			/// </summary>
			public void AddTask(LANPlayerManager.Task task)
			{
				this.m_originTaskList.Add(task);
			}
			/// <summary>
			/// Positions out of range append instead, including a position equal to the count.
			/// Inserting at taskIndex + 1 after the last step therefore still places the new step
			/// next.
			/// </summary>
			private void InsertTask(LANPlayerManager.Task newTask, int position)
			{
				if (position < 0 || position >= this.m_TaskList.Count)
				{
					this.m_TaskList.Add(newTask);
				}
				else
				{
					this.m_TaskList.Insert(position, newTask);
				}
			}
			/// <summary>
			/// Runs only once: any call after the state has left Pending is ignored. Progress is
			/// reset to 0 before the state changes, and the thread is named from the host and the
			/// job type.
			/// </summary>
			public void ExecuteAsync()
			{
				if (this.m_ExecuteState != JobState.Pending)
				{
					return;
				}
				this._update_player_job_progress(0);
				this.m_ExecuteState = JobState.Executing;
				this.m_ExecutingThread = new Thread(new ThreadStart(this._execute));
				this.m_ExecutingThread.Name = this._host + " " + this.m_Type;
				this.m_ExecutingThread.Priority = ThreadPriority.BelowNormal;
				this.m_ExecutingThread.Start();
			}
			/// <summary>
			/// Asks the job thread to stop and waits up to 5 s, polling every 50 ms. If the thread
			/// is still alive then, it is aborted and the job is marked Canceled here. If it stops
			/// in time, _execute sets Canceled itself because it sees the flag. Returns at once
			/// when no thread was ever started.
			/// </summary>
			public void Abort()
			{
				this.m_Abort = true;
				DateTime now = DateTime.Now;
				while (this.m_ExecutingThread != null && this.m_ExecutingThread.IsAlive)
				{
					if (DateTime.Now - now > new TimeSpan(0, 0, 5))
					{
						this.m_ExecutingThread.Abort();
						this.m_ExecuteState = JobState.Canceled;
						this._update_player_job_state(this.m_Type + " Process stopped", 0);
						return;
					}
					Thread.Sleep(50);
				}
			}
			/// <summary>
			/// Meant for jobs that have not started. It sets the flag and the state without waiting
			/// and leaves removal from the pending queue to the job monitor.
			/// </summary>
			public void Cancel()
			{
				this.m_Abort = true;
				this.m_ExecuteState = JobState.Canceled;
				this._update_player_job_state(this.m_Type + " process canceled", 0);
			}
			private void _update_player_online_state(OnlineState state)
			{
				if (this.UpdatePlayerOnlineStateEvent != null)
				{
					this.UpdatePlayerOnlineStateEvent(this._playerID, state);
				}
			}
			private void _update_player_system_info(PlayerSystemInfo systemInfo)
			{
				if (this.PlayerSystemInfoUpdated != null)
				{
					this.PlayerSystemInfoUpdated(this.PlayerUuid, systemInfo);
				}
			}
			/// <summary>
			/// A retryCount above zero appends a retry note. retryCount is the zero-based pass
			/// index, so the third pass of a six-step Export job reports "Export 1/6 (Retry 2)".
			/// </summary>
			private void _update_player_job_state(string message, int retryCount = 0)
			{
				if (this.UpdatePlayerJobStateEvent != null)
				{
					this.UpdatePlayerJobStateEvent(this, message + ((retryCount > 0) ? (" (Retry " + retryCount + ")") : ""));
				}
			}
			private void _update_player_job_progress(int percentage)
			{
				if (this.UpdatePlayerJobProgressEvent != null)
				{
					this.UpdatePlayerJobProgressEvent(this, percentage);
				}
			}
			private void _update_player_job_log(string message)
			{
				if (this.UpdatePlayerJobLogEvent != null)
				{
					this.UpdatePlayerJobLogEvent(this, message);
				}
			}
			private void _update_player_password(string password)
			{
				if (this.UpdatePlayerPasswordEvent != null)
				{
					this.UpdatePlayerPasswordEvent(this._playerID, password);
				}
			}
			private void _update_player_address(string ip, int port)
			{
				if (this.UpdatePlayerAddressEvent != null)
				{
					this.UpdatePlayerAddressEvent(this._playerID, ip, port);
				}
			}
			/// <summary>
			/// Locates the player and logs in with the password snapshot. It returns the driver
			/// only on Success, after reporting Online. Unauthorized reports InvalidPassword, any
			/// other code reports Missing, and both return null. The caller owns the returned
			/// session and calls Logout when its step succeeds.
			/// </summary>
			private IDeviceDriver _login()
			{
				if (this.m_Abort)
				{
					return null;
				}
				var deviceDriver = this._locate();
				if (deviceDriver == null)
				{
					return null;
				}
				var code = ReturnCode.NonTcpConnect;
				code = deviceDriver.Login(this._password);
				if (code == ReturnCode.Success)
				{
					_update_player_online_state(OnlineState.Online);
					return deviceDriver;
				}
				if (code == ReturnCode.Unauthorized)
				{
					this._update_player_online_state(OnlineState.InvalidPassword);
					return null;
				}
				this._update_player_online_state(OnlineState.Missing);
				return null;
			}
			/// <summary>
			/// Builds a driver for the job's API; only Xmp2 and Adapi20Console get one, and any
			/// other API returns null without a report. It then confirms the player's identity by
			/// reading the UPnP description up to three times, 200 ms apart.
			/// </summary>
			private IDeviceDriver _locate()
			{
				if (this.m_Abort)
				{
					return null;
				}
				IDeviceDriver result = null;
				switch (this._api)
				{
				case DeviceApi.Xmp2:
					result = XmpApi.Create(this._host, this._port);
					break;
				case DeviceApi.Adapi20Console:
					result = Adapter.Create(this._host, this._port);
					break;
				}
				if (result == null)
				{
					return null;
				}
				SAUpnpDeviceDescription upnpDescription = null;
				for (int i = 0; i <= 2; i++)
				{
					if (this.m_Abort)
					{
						return null;
					}
					upnpDescription = UpnpDeviceParser.Parse(result.UpnpDescriptionUri());
					if (upnpDescription != null)
					{
						break;
					}
					Thread.Sleep(200);
				}
				// The player counts as found only when the UDN starts with UUID: and the text
				// after those five characters names this job's player ID. A different device
				// answering at the same address is therefore reported Missing.
				if (upnpDescription == null || !upnpDescription.Device.UDN.StartsWith("UUID:", StringComparison.OrdinalIgnoreCase) || !(this._playerID == new Guid(upnpDescription.Device.UDN.Substring(5))))
				{
					this._update_player_online_state(OnlineState.Missing);
					return null;
				}
				return result;
			}
			/// <summary>
			/// Runs the step list in up to three passes. A step that cannot finish breaks out of
			/// the inner loop, which leaves taskIndex below the list length; the pass then sleeps
			/// 200 ms and starts over from the first step. A pass that reaches the end stops the
			/// loop. The final state comes from the abort flag and from whether the last pass
			/// finished.
			/// </summary>
			private void _execute()
			{
				int taskIndex = 0;
				int progress = 0;
				for (int i = 0; i < 3; i++)
				{
					if (this.m_Abort)
					{
						break;
					}
					taskIndex = 0;
					progress = 0;
					// Refill from the origin list, so expanded and retry steps from a failed pass
					// are dropped and created again.
					this.m_TaskList.Clear();
					foreach (LANPlayerManager.Task originTask in this.m_originTaskList)
					{
						this.m_TaskList.Add(originTask);
					}
					this._update_player_job_progress(progress);
					this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
					while (taskIndex < this.m_TaskList.Count)
					{
						if (this.m_Abort)
						{
							break;
						}
						// Locate succeeds when a login works; a failed login ends the pass.
						if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Locate)
						{
							IDeviceDriver deviceDriver = this._login();
							if (deviceDriver == null)
							{
								break;
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Upload)
						{
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
							// Unpacks the four-part argument. The target is cloned, so a retry
							// step built from it gets its own copy and not the shared target.
							object[] uploadArgs = (object[])this.m_TaskList[taskIndex].Argument;
							var fileInfo = new FileInfo((string)uploadArgs[0]);
							var deviceFile = ((DeviceFile)uploadArgs[1]).Clone();
							int retry = (int)uploadArgs[2];
							bool resume = (bool)uploadArgs[3];
							IDeviceDriver deviceDriver = null;
							this._update_player_job_log("Upload: " + deviceFile + " " + fileInfo);
							deviceDriver = this._login();
							if (deviceDriver == null || (this._api != DeviceApi.Xmp2 && this._api != DeviceApi.Adapi20Console))
							{
								break;
							}
							bool uploaded = false;
							// EchoP1 players use the XmpApi upload overload that takes an extra
							// numeric argument; every other family uses the driver's generic
							// upload. Both receive _is_abort, so a long transfer can stop when the
							// job is aborted.
							if (this._family == DeviceHardwareFamily.EchoP1)
							{
								var xmpApi = (XmpApi)deviceDriver;
								if (xmpApi.Upload(fileInfo.FullName, deviceFile, 716800, this._is_abort))
								{
									uploaded = true;
								}
							}
							else
							{
								if (deviceDriver.Upload(fileInfo.FullName, deviceFile, this._is_abort))
								{
									uploaded = true;
								}
							}
							// A failed upload with retries left queues a resuming copy directly
							// after this step and carries on. The pass fails only when retry is
							// already 0.
							if (!uploaded)
							{
								if (retry > 0)
								{
									this.InsertTask(LANPlayerManager.Task.CreateUpload(fileInfo.FullName, deviceFile, retry - 1, true), taskIndex + 1);
								}
								else
								{
									this._update_player_job_state(this.m_Type + " Failed", i);
									break;
								}
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Delete)
						{
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
							DeviceFile[] filesToDelete = (DeviceFile[])this.m_TaskList[taskIndex].Argument;
							// Every file is logged before the login.
							foreach (DeviceFile fileToDelete in filesToDelete)
							{
								this._update_player_job_log("Delete: " + fileToDelete.FullName);
							}
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null || this.m_Abort)
							{
								break;
							}
							// Skipping the call on an empty array lets an empty Delete step
							// succeed after a plain login.
							if (filesToDelete.Length > 0 && !deviceDriver.DeleteFiles(filesToDelete))
							{
								break;
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.GetSystemInfo)
						{
							this._update_player_job_log("Get Player System Info.");
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null || this.m_Abort)
							{
								break;
							}
							// System info is read only through the Adapter driver; any other
							// driver ends the pass.
							var adapter = deviceDriver as Adapter;
							PlayerSystemInfo systemInfo;
							if (adapter == null || !adapter.GetSystemInfo(out systemInfo))
							{
								break;
							}
							deviceDriver.Logout();
							this._update_player_system_info(systemInfo);
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.SetWAN)
						{
							this._update_player_job_log("Set WAN.");
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null || this.m_Abort)
							{
								break;
							}
							var adapter = deviceDriver as Adapter;
							if (adapter == null || !adapter.SetWanMode())
							{
								break;
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Play)
						{
							this._update_player_job_log("Resume playback.");
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null || this.m_Abort)
							{
								break;
							}
							// Xmp2 restarts the root index.smil and ignores the call's result.
							// Adapter players must report success, and any other API ends the
							// pass.
							if (this._api == DeviceApi.Xmp2)
							{
								var xmpApi = deviceDriver as XmpApi;
								if (xmpApi == null)
								{
									break;
								}
								xmpApi.Play(new DeviceFile("/", "index.smil", FileType.Media));
							}
							else
							{
								if (this._api != DeviceApi.Adapi20Console)
								{
									break;
								}
								var adapter = deviceDriver as Adapter;
								if (adapter == null || !adapter.Play(new DeviceFile("/", "index.smil", FileType.Media)))
								{
									break;
								}
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.PlayCustom)
						{
							var playArgs = (object[])this.m_TaskList[taskIndex].Argument;
							var deviceFile = (DeviceFile)playArgs[0];
							var background = (bool)playArgs[1];
							this._update_player_job_log("Play " + deviceFile.Name);
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null || this.m_Abort)
							{
								break;
							}
							if (this._api == DeviceApi.Xmp2)
							{
								var xmpApi = deviceDriver as XmpApi;
								if (xmpApi == null)
								{
									break;
								}
								// On EchoP1 the step pauses 3 s after the play request before
								// logging out.
								xmpApi.Play(deviceFile, background);
								if (this._family == DeviceHardwareFamily.EchoP1)
								{
									Thread.Sleep(3000);
								}
							}
							else
							{
								if (this._api != DeviceApi.Adapi20Console)
								{
									break;
								}
								var adapter = deviceDriver as Adapter;
								if (adapter == null || !adapter.PlayCustom(deviceFile))
								{
									break;
								}
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Stop)
						{
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
							this._update_player_job_log("Stop playback.");
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null || this.m_Abort)
							{
								break;
							}
							// Only Xmp2 sends a stop command, and it must succeed. On
							// Adapi20Console the step only proves a login, and any other API ends
							// the pass.
							if (this._api == DeviceApi.Xmp2)
							{
								var xmpApi = deviceDriver as XmpApi;
								if (xmpApi == null || !xmpApi.Stop())
								{
									break;
								}
							}
							else
							{
								if (this._api != DeviceApi.Adapi20Console)
								{
									break;
								}
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.GetSettings)
						{
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
							this._update_player_job_log("Get settings");
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null || this.m_Abort || (this._api != DeviceApi.Xmp2 && this._api != DeviceApi.Adapi20Console))
							{
								break;
							}
							var settings = new Dictionary<string, string>();
							string modelNumber = string.Empty;
							string nickname = string.Empty;
							// GetSettings returns a flat array of alternating names and values.
							// Pairs are read two at a time and a trailing odd element is ignored:
							// [a, 1, b, 2, c] gives {a: 1, b: 2}.
							string[] settingPairs = deviceDriver.GetSettings();
							for (int k = 0; k + 1 < settingPairs.Length; k += 2)
							{
								settings.Add(settingPairs[k], settingPairs[k + 1]);
							}
							SAUpnpDeviceDescription upnpDescription = UpnpDeviceParser.Parse(deviceDriver.UpnpDescriptionUri());
							// Settings are reported only when the UPnP description could be read.
							// The nickname prefers the player's info.playerName setting over the
							// UPnP nickname.
							if (upnpDescription != null)
							{
								if (settings.ContainsKey("info.playerName"))
								{
									nickname = settings["info.playerName"];
								}
								else
								{
									if (upnpDescription != null)
									{
										nickname = upnpDescription.IANickname;
									}
								}
								if (upnpDescription != null)
								{
									modelNumber = upnpDescription.Device.ModelNumber;
								}
								if (this.PlayerSettingUpdated != null)
								{
									this.PlayerSettingUpdated(this, new PlayerSettingEventArgs(this._playerID, nickname, modelNumber));
								}
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Reboot)
						{
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
							var rebootArgs = (object[])this.m_TaskList[taskIndex].Argument;
							int seconds = (int)rebootArgs[0];
							bool force = (bool)rebootArgs[1];
							var newip = (string)rebootArgs[2];
							// The start time is taken before any forced reboot, so the 20 s pause
							// after the reboot command counts against the timeout.
							var now = DateTime.Now;
							// Clamp the wait to 30..600 s: 10 becomes 30, 900 becomes 600, and the
							// 150 that upgrades use is kept.
							if (seconds < 30)
							{
								seconds = 30;
							}
							else
							{
								if (seconds > 600)
								{
									seconds = 600;
								}
							}
							TimeSpan rebootTimeout = new TimeSpan(0, 0, seconds);
							IDeviceDriver deviceDriver = null;
							if (force)
							{
								this._update_player_job_log("Forcing reboot");
								deviceDriver = this._login();
								if (deviceDriver == null || !deviceDriver.Reboot())
								{
									break;
								}
								for (int l = 0; l < 20; l++)
								{
									if (this.m_Abort)
									{
										break;
									}
									Thread.Sleep(1000);
								}
								deviceDriver = null;
							}
							// A changed host is sent to the manager, always with port 80, before
							// polling starts.
							if (!this._host.Equals(newip))
							{
								this._update_player_address(newip, 80);
							}
							this._update_player_job_log("Waiting reboot");
							// Polls for the player until the timeout. After each miss it sleeps up
							// to 10 s (20 sleeps of 500 ms) before the next try, so a 150 s budget
							// allows at most about 15 attempts.
							while (DateTime.Now - now < rebootTimeout)
							{
								if (this.m_Abort)
								{
									break;
								}
								deviceDriver = this._locate();
								if (deviceDriver != null)
								{
									break;
								}
								for (int m = 0; m < 20; m++)
								{
									if (this.m_Abort)
									{
										break;
									}
									Thread.Sleep(500);
								}
							}
							if (this.m_Abort)
							{
								break;
							}
							// Only a player that was never located in time fails the step. The
							// login tries below (up to 20, 500 ms apart) do not fail it, even if
							// none of them succeeds.
							if (deviceDriver == null)
							{
								this._update_player_job_state(this.m_Type + " Player not found", i);
								break;
							}
							for (int n = 0; n < 20; n++)
							{
								if (this.m_Abort)
								{
									break;
								}
								deviceDriver = this._login();
								if (deviceDriver != null)
								{
									deviceDriver.Logout();
									break;
								}
								Thread.Sleep(500);
							}
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Wait)
						{
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
							// The Wait argument is a boxed int holding milliseconds.
							int milliseconds = (int)this.m_TaskList[taskIndex].Argument;
							var waitStart = DateTime.Now;
							var waitTime = new TimeSpan(0, 0, 0, 0, milliseconds);
							this._update_player_job_log("Waiting");
							while (DateTime.Now - waitStart < waitTime)
							{
								if (this.m_Abort)
								{
									break;
								}
								Thread.Sleep(500);
							}
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Config)
						{
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + this.m_TaskList.Count, i);
							var dictionary = (Dictionary<string, string>)this.m_TaskList[taskIndex].Argument;
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							// Config is applied only to Adapi20Console players, through
							// Adapter.ChangeSettings; any other API ends the pass.
							if (deviceDriver == null || this.m_Abort || this._api != DeviceApi.Adapi20Console)
							{
								break;
							}
							var adapter = deviceDriver as Adapter;
							if (adapter == null || !adapter.ChangeSettings(dictionary))
							{
								break;
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.Upgrade)
						{
							// This step does not send the firmware; earlier Upload steps built by
							// _execute_job do that. Here the local file must still exist, players
							// that are not Xmp2 must log in, and the step then waits for the
							// player to apply the update.
							this._update_player_job_state(this.m_Type + " " + (taskIndex + 1) + "/" + (this.m_TaskList.Count), i);
							var fileName = (string)this.m_TaskList[taskIndex].Argument;
							if (!File.Exists(fileName))
							{
								this._update_player_job_state(this.m_Type + " File not found: " + fileName, i);
								break;
							}
							IDeviceDriver deviceDriver = null;
							if (this._api != DeviceApi.Xmp2)
							{
								deviceDriver = this._login();
								if (deviceDriver == null)
								{
									break;
								}
							}
							if (this.m_Abort)
							{
								break;
							}
							this._update_player_job_log("Firmware upload: " + fileName);
							if (this._api != DeviceApi.Xmp2 && this._api != DeviceApi.Adapi20Console)
							{
								break;
							}
							this._update_player_job_log("Firmware updating");
							// The wait is 180 s, or 60 s on EchoG1 and EchoG2, in 1 s sleeps that
							// end early on abort.
							int updateSeconds = 180;
							if (this._family == DeviceHardwareFamily.EchoG1 || this._family == DeviceHardwareFamily.EchoG2)
							{
								updateSeconds = 60;
							}
							for (int second = 0; second < updateSeconds; second++)
							{
								if (this.m_Abort)
								{
									break;
								}
								Thread.Sleep(1000);
							}
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.PreAction)
						{
							// A firmware version that cannot be parsed skips the check. A parsed
							// version below the export minimum for this device type fails the pass
							// and logs the minimum. Otherwise the step only confirms that a login
							// works.
							var playerVersion = DeviceVersion.Parse(this._firmwareVersion);
							var requiredVersion = LANPlayerStatus.ExportRequiredVersion(this._deviceType);
							if (playerVersion != null && playerVersion < requiredVersion)
							{
								this._update_player_job_state(this.m_Type + " Firmware is out of date.", i);
								this._update_player_job_log("Minimum required version: " + requiredVersion.ToString());
								break;
							}
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null)
							{
								break;
							}
							deviceDriver.Logout();
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.StopOfStopThen)
						{
							// Expands after this step into Stop, one Upload per syncing file (no
							// retries, no resume), a foreground PlayCustom of the syncing SMIL,
							// and on Adapi20Console a 5 s Wait. The last entry whose name ends in
							// .smil becomes the play target; without one it is index.smil in the
							// root.
							var contentsOfSyncing = (Dictionary<string, DeviceFile>)this.m_TaskList[taskIndex].Argument;
							var newTasks = new List<LANPlayerManager.Task>();
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null)
							{
								break;
							}
							if (this._api == DeviceApi.Xmp2 || this._api == DeviceApi.Adapi20Console)
							{
								newTasks.Add(LANPlayerManager.Task.CreateStop());
								if (contentsOfSyncing.Count > 0)
								{
									var target = new DeviceFile("", "index.smil", FileType.Media);
									foreach (var content in contentsOfSyncing)
									{
										if (content.Value.Name.EndsWith(".smil", StringComparison.OrdinalIgnoreCase))
										{
											target = content.Value;
										}
										newTasks.Add(LANPlayerManager.Task.CreateUpload(content.Key, content.Value, 0, false));
									}
									newTasks.Add(LANPlayerManager.Task.CreatePlayCunstom(target, false));
								}
								if (this._api == DeviceApi.Adapi20Console)
								{
									newTasks.Add(LANPlayerManager.Task.CreateWait(5000));
								}
							}
							deviceDriver.Logout();
							// Insert in order right after the current step, so the expansion runs
							// before anything already queued behind it.
							int insertPosition = taskIndex + 1;
							foreach (LANPlayerManager.Task newTask in newTasks)
							{
								this.InsertTask(newTask, insertPosition++);
							}
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.RollCall_StopThen || this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.RollCall_PlayAnd)
						{
							// Compares the wanted files with the player's media listing and plans
							// uploads and deletions. A null map or a failed login ends the pass. A
							// null listing on Xmp2 or Adapi20Console logs a file-system message
							// and also ends it.
							var newTasks = new List<LANPlayerManager.Task>();
							var contentsToSync = (Dictionary<string, DeviceFile>)this.m_TaskList[taskIndex].Argument;
							if (contentsToSync == null)
							{
								break;
							}
							DeviceFile[] playerFiles = null;
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null)
							{
								break;
							}
							playerFiles = deviceDriver.FindFile(new DeviceFile(string.Empty, string.Empty, FileType.Media), true);
							deviceDriver.Logout();
							if (this.m_Abort)
							{
								break;
							}
							if (playerFiles == null)
							{
								if (this._api != DeviceApi.Xmp2 && this._api != DeviceApi.Adapi20Console)
								{
									break;
								}
								this._update_player_job_log("File system error, reset player first.");
								break;
							}
							var filesToUpload = new Dictionary<string, DeviceFile>();
							var keptFiles = new List<DeviceFile>();
							var resumedFiles = new List<DeviceFile>();
							// Local files that no longer exist are skipped. They are not uploaded,
							// and any player copy of them is not kept, so that copy ends up in the
							// delete list.
							foreach (var content in contentsToSync)
							{
								var localFile = new FileInfo(content.Key);
								if (localFile.Exists)
								{
									bool alreadyOnPlayer = false;
									DeviceFile partialFile = null;
									foreach (var playerFile in playerFiles)
									{
										// A candidate is a media file with the same directory and
										// name, compared case-sensitively, whose name does not
										// start with PLAYLIST in any letter case.
										if (playerFile.FileType == FileType.Media && !playerFile.Name.StartsWith("PLAYLIST", StringComparison.OrdinalIgnoreCase) && playerFile.Directory.Equals(content.Value.Directory, StringComparison.Ordinal) && playerFile.Name.Equals(content.Value.Name, StringComparison.Ordinal))
										{
											// When the times match to the second and the sizes are
											// equal, a fully transferred copy is kept and nothing
											// is uploaded. A partly transferred copy becomes the
											// resume target, and the one with the most bytes
											// already sent wins: candidates at 40 and 70 of 100
											// bytes leave the 70 one.
											if (this._api == DeviceApi.Xmp1 || _compare_mtime(playerFile.ModifiedTime, localFile.LastWriteTime))
											{
												if (playerFile.Size == localFile.Length)
												{
													if (playerFile.TransferedSize == playerFile.Size)
													{
														alreadyOnPlayer = true;
														keptFiles.Add(playerFile);
														break;
													}
													if (playerFile.TransferedSize >= playerFile.Size || (partialFile != null && playerFile.TransferedSize <= partialFile.TransferedSize))
													{
														continue;
													}
													partialFile = playerFile;
													continue;
												}
											}
											// On Xmp2, a same-named file whose time or size
											// differs is kept out of the delete list. The file is
											// still uploaded, because alreadyOnPlayer stays false.
											if (this._api == DeviceApi.Xmp2)
											{
												keptFiles.Add(playerFile);
												break;
											}
										}
									}
									if (!alreadyOnPlayer)
									{
										// A partial copy is uploaded into the player's existing
										// entry; otherwise the upload goes to the requested
										// target.
										if (partialFile != null)
										{
											filesToUpload.Add(content.Key, partialFile);
											resumedFiles.Add(partialFile);
										}
										else
										{
											filesToUpload.Add(content.Key, content.Value);
										}
									}
								}
							}
							// Everything in the listing that is neither kept nor a resume target
							// is deleted, which includes PLAYLIST-prefixed entries.
							var filesToDelete = new List<DeviceFile>(playerFiles);
							foreach (var keptFile in keptFiles)
							{
								filesToDelete.Remove(keptFile);
							}
							foreach (var resumedFile in resumedFiles)
							{
								filesToDelete.Remove(resumedFile);
							}
							if (this.m_Abort)
							{
								break;
							}
							// StopThen deletes first, then uploads with 3 retries each and plays.
							// PlayAnd uploads and plays before deleting, so the old files remain
							// until the new playlist has been started.
							switch (this.m_TaskList[taskIndex].Type)
							{
							case LANPlayerManager.TaskType.RollCall_StopThen:
								if (filesToDelete.Count > 0)
								{
									newTasks.Add(LANPlayerManager.Task.CreateDelete(filesToDelete.ToArray()));
								}
								foreach (var upload in filesToUpload)
								{
									newTasks.Add(LANPlayerManager.Task.CreateUpload(upload.Key, upload.Value, 3, false));
								}
								newTasks.Add(LANPlayerManager.Task.CreatePlay());
								break;
							case LANPlayerManager.TaskType.RollCall_PlayAnd:
								foreach (var upload in filesToUpload)
								{
									newTasks.Add(LANPlayerManager.Task.CreateUpload(upload.Key, upload.Value, 3, false));
								}
								newTasks.Add(LANPlayerManager.Task.CreatePlay());
								if (filesToDelete.Count > 0)
								{
									newTasks.Add(LANPlayerManager.Task.CreateDelete(filesToDelete.ToArray()));
								}
								break;
							}
							int insertPosition = taskIndex + 1;
							foreach (LANPlayerManager.Task newTask in newTasks)
							{
								this.InsertTask(newTask, insertPosition++);
							}
						}
						else if (this.m_TaskList[taskIndex].Type == LANPlayerManager.TaskType.PostAction)
						{
							IDeviceDriver deviceDriver = null;
							deviceDriver = this._login();
							if (deviceDriver == null)
							{
								break;
							}
							deviceDriver.Logout();
						}
						// Progress is the share of finished steps in the working list and never
						// goes down within a pass. Example: 1 of 3 steps gives 33; if step 2
						// inserts four more steps, 2 * 100 / 7 = 28 is ignored and 33 stays.
						taskIndex++;
						int newProgress = taskIndex * 100 / this.m_TaskList.Count;
						if (newProgress > progress)
						{
							progress = newProgress;
						}
						this._update_player_job_progress(progress);
					}
					// Reaching the end of the list finishes the job; otherwise the next pass
					// starts after 200 ms.
					if (taskIndex == this.m_TaskList.Count)
					{
						break;
					}
					Thread.Sleep(200);
				}
				// The final state message is only the job type. The state change itself is what
				// _update_player_job_state reports.
				string message = this.m_Type + " ";
				if (this.m_Abort)
				{
					this.m_ExecuteState = JobState.Canceled;
				}
				else
				{
					if (taskIndex == this.m_TaskList.Count)
					{
						this._update_player_online_state(OnlineState.Online);
						this.m_ExecuteState = JobState.Completed;
					}
					else
					{
						this.m_ExecuteState = JobState.Failed;
					}
				}
				this._update_player_job_log(this.Type + " " + this.State);
				this._update_player_job_state(message, 0);
			}
			private bool _is_abort()
			{
				return this.m_Abort;
			}
			/// <summary>
			/// Treats two times as equal when they agree in UTC down to the whole second and
			/// ignores milliseconds: 10:00:05.900 and 10:00:05.100 match, while 10:00:05.900 and
			/// 10:00:06.000 do not.
			/// </summary>
			private static bool _compare_mtime(DateTime t1, DateTime t2)
			{
				var utc1 = t1.ToUniversalTime();
				var utc2 = t2.ToUniversalTime();
				return utc1.Year == utc2.Year && utc1.Month == utc2.Month && utc1.Day == utc2.Day && utc1.Hour == utc2.Hour && utc1.Minute == utc2.Minute && utc1.Second == utc2.Second;
			}
		}
		public event LANPlayerManager.PlayerJobStatusChangeHandler PlayerJobStatusChanged;
		public event LANPlayerManager.LANPlayerStatusChangeEventHandler LANPlayerStatusChanged;
		/// <summary>
		/// Raised by _update_monitor while the dirty flag is set; Close removes all its handlers.
		/// </summary>
		public event EventHandler<EventArgs> StatusChanged;
		private void OnPlayerStatusChanged(Guid playerID, PlayerChangeMode mode, LANPlayerStatus status)
		{
			if (this.LANPlayerStatusChanged != null)
			{
				this.LANPlayerStatusChanged(this, new LANPlayerStatusChangeEventArgs(playerID, mode, status));
			}
		}
		/// <summary>
		/// History file for the player list. It stays null until SetPlaylistPlayerInfoToFile is
		/// called, and _save writes nothing while it is null.
		/// </summary>
		private FileInfo m_playerInfoInPlaylist;
		/// <summary>
		/// History file for manually added players, written by _save after the playlist file.
		/// </summary>
		private FileInfo m_playerInfoManualAdd;
		/// <summary>
		/// Each lock is taken with a 10 s timeout. A timeout raises ApplicationException, which the
		/// callers catch and treat as a skipped step or a failed add.
		/// </summary>
		private ReaderWriterLock m_StatusMapReadWriteLock = new ReaderWriterLock();
		private ReaderWriterLock m_PendingJobReadWriteLock = new ReaderWriterLock();
		private ReaderWriterLock m_ExecutingJobReadWriteLock = new ReaderWriterLock();
		/// <summary>
		/// Players keyed by UUID. The values are shared objects that job callbacks and public calls
		/// change in place.
		/// </summary>
		private ConcurrentDictionary<Guid, LANPlayerStatus> m_PlayerStatusMap = new ConcurrentDictionary<Guid, LANPlayerStatus>();
		/// <summary>
		/// Manually added players keyed by the UUID text. They are saved to their own file and
		/// capped when loaded.
		/// </summary>
		private ConcurrentDictionary<string, PlayerHistoryItem> m_ManualAddPlayerStatusMap = new ConcurrentDictionary<string, PlayerHistoryItem>();
		/// <summary>
		/// Jobs waiting for _permission_execute_job; the job monitor starts them one at a time.
		/// </summary>
		private List<LANPlayerManager.PlayerJob> m_PendingJobQueue = new List<LANPlayerManager.PlayerJob>();
		/// <summary>
		/// Jobs whose threads have been started. The job monitor removes them once they are
		/// finished, failed or canceled.
		/// </summary>
		private List<LANPlayerManager.PlayerJob> m_ExecutingJobQueue = new List<LANPlayerManager.PlayerJob>();
		private static LANPlayerManager c_Instance = null;
		/// <summary>
		/// Holds the temporary files created for firmware updates; disposed in Close.
		/// </summary>
		private static RecycleBin c_RecycledBin = new RecycleBin();
		/// <summary>
		/// Bit mask of device types. Only players whose type bits all lie inside it are added or
		/// monitored.
		/// </summary>
		private DeviceType m_PlayerModelFilter = DeviceType.DSign;
		/// <summary>
		/// Extra files per hardware family that some exports and upgrades send first; only the
		/// EchoP1 entry is read.
		/// </summary>
		private Dictionary<DeviceHardwareFamily, Dictionary<string, DeviceFile>> m_PlayerSyncingContent = new Dictionary<DeviceHardwareFamily, Dictionary<string, DeviceFile>>();
		private Thread m_OnlineMonitorThread;
		private Thread m_JobMonitorThread;
		/// <summary>
		/// Set at the end of Startup. Together with m_Finalizing it gates almost every public call
		/// and callback.
		/// </summary>
		private bool m_Startup;
		private bool m_Finalizing;
		/// <summary>
		/// Shared dirty flag. Handlers set it, and only _update_monitor clears it.
		/// </summary>
		private bool m_HasUpdated;
		private LANPlayerManager()
		{
		}
		/// <summary>
		/// Creates the instance on the first call and returns that same instance afterwards.
		/// </summary>
		public static LANPlayerManager GetInstance()
		{
			if (LANPlayerManager.c_Instance == null)
			{
				LANPlayerManager.c_Instance = new LANPlayerManager();
			}
			return LANPlayerManager.c_Instance;
		}
		/// <summary>
		/// Remembers the path for _save and loads the players in that file at once; ignored during
		/// shutdown.
		/// </summary>
		public void SetPlaylistPlayerInfoToFile(string path)
		{
			if (this.m_Finalizing)
			{
				return;
			}
			this.m_playerInfoInPlaylist = new FileInfo(path);
			this._loadPlayerInfoInPlaylist(ref this.m_playerInfoInPlaylist);
		}
		public void SetManualAddPlayerInfoToFile(string path)
		{
			if (this.m_Finalizing)
			{
				return;
			}
			this.m_playerInfoManualAdd = new FileInfo(path);
			this._loadManualAddPlayerInfo(ref this.m_playerInfoManualAdd);
		}
		public void AddPlayerProfile(DeviceType type, Guid uuid, int prefixByteCount, List<string> models, DeviceVersion requiredExport, DeviceVersion requiredConfigure)
		{
			LANPlayerStatus.AddPlayerProfile(type, uuid, prefixByteCount, models, requiredExport, requiredConfigure);
		}
		/// <summary>
		/// Replacing an existing family stores a copy of files. A new family stores the caller's
		/// dictionary itself, so later changes the caller makes to it are seen here.
		/// </summary>
		public void AddPlayerSyncingContent(DeviceHardwareFamily family, Dictionary<string, DeviceFile> files)
		{
			if (this.m_PlayerSyncingContent.ContainsKey(family))
			{
				this.m_PlayerSyncingContent[family] = new Dictionary<string, DeviceFile>(files);
			}
			else
			{
				this.m_PlayerSyncingContent.Add(family, files);
			}
		}
		/// <summary>
		/// Starts the online and job monitor threads, spinning until each is alive. Only then does
		/// it set m_Startup and start UPnP auto-detection, because discovery callbacks and _newjob
		/// do nothing until m_Startup is true. Each call starts a new pair of threads.
		/// </summary>
		public void Startup()
		{
			this.m_OnlineMonitorThread = new Thread(new ThreadStart(this._online_monitor));
			this.m_OnlineMonitorThread.Name = "PlayerManager: OnlineMonitor";
			this.m_OnlineMonitorThread.Priority = ThreadPriority.Lowest;
			this.m_OnlineMonitorThread.Start();
			while (!this.m_OnlineMonitorThread.IsAlive)
			{
			}
			this.m_JobMonitorThread = new Thread(new ThreadStart(this._job_monitor));
			this.m_JobMonitorThread.Name = "PlayerManager: JobMonitor";
			this.m_JobMonitorThread.Priority = ThreadPriority.Lowest;
			this.m_JobMonitorThread.Start();
			while (!this.m_JobMonitorThread.IsAlive)
			{
			}
			this.m_Startup = true;
			this._upnpDiscoverManager = new UpnpDiscoverManager();
			this._upnpDiscoverManager.IsAutoDetect = true;
			this._upnpDiscoverManager.UpnpDiscoverDeviceFound += new UpnpDiscoverManager.UpnpDiscoverDeviceFoundEventHandler(this._upnpDiscoverManager_UpnpDiscoverDeviceFound);
			this._upnpDiscoverManager.StartAutoDetect();
		}
		private UpnpDiscoverManager _upnpDiscoverManager;
		/// <summary>
		/// Discovery callback: turns the description into a status, merges it into the map and
		/// queues a Locate. _newjob refuses that Locate when one is already pending or running for
		/// the player.
		/// </summary>
		private void _upnpDiscoverManager_UpnpDiscoverDeviceFound(object sender, SAUpnpDeviceDescription desc)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			if (desc != null)
			{
				var playerStatus = this._upnpdesc_to_status(desc);
				if (playerStatus != null && this._add_playerstatus(playerStatus))
				{
					this._newjob(JobType.Locate, playerStatus.Uuid, null);
				}
			}
		}
		/// <summary>
		/// The returned list is a snapshot, so later map changes do not alter it, but the status
		/// objects inside it are the live ones.
		/// </summary>
		public ReadOnlyCollection<LANPlayerStatus> PlayerStatus
		{
			get
			{
				return (from x in this.m_PlayerStatusMap
				select x.Value).ToList<LANPlayerStatus>().AsReadOnly();
			}
		}
		/// <summary>
		/// Removes every player that PlayerGroupManager places in no group (Guid.Empty), then
		/// returns the UPnP detection task, which can add those players back as they answer. The
		/// reader lock is upgraded to a writer for the removals. Any exception, a lock timeout
		/// included, skips the removals, but detection still runs.
		/// </summary>
		public System.Threading.Tasks.Task RefreshPlayer()
		{
			try
			{
				this.m_StatusMapReadWriteLock.AcquireReaderLock(10000);
				try
				{
					var groupManager = PlayerGroupManager.GetInstance();
					var ungroupedPlayerIDs = (from pair in this.m_PlayerStatusMap
					where groupManager.GetGroupID(pair.Key) == System.Guid.Empty
					select pair.Key).ToList<Guid>();
					LockCookie lockCookie = this.m_StatusMapReadWriteLock.UpgradeToWriterLock(10000);
					try
					{
						foreach (var playerID in ungroupedPlayerIDs)
						{
							LANPlayerStatus removed;
							this.m_PlayerStatusMap.TryRemove(playerID, out removed);
						}
					}
					finally
					{
						this.m_StatusMapReadWriteLock.DowngradeFromWriterLock(ref lockCookie);
					}
				}
				finally
				{
					this.m_StatusMapReadWriteLock.ReleaseReaderLock();
				}
			}
			catch (Exception)
			{
			}
			return this._upnpDiscoverManager.Detect();
		}
		public bool NewJobConfigureWanMode(Guid playerID)
		{
			return this._newjob(JobType.SetWAN, playerID, null);
		}
		public bool NewJobExport(Guid playerID, Dictionary<string, DeviceFile> files)
		{
			return this._newjob(JobType.Export, playerID, files);
		}
		/// <summary>
		/// Resets job state, progress and message for each known ID and skips unknown IDs.
		/// m_HasUpdated is assigned rather than only set, so an empty ID list clears a pending
		/// update.
		/// </summary>
		public void JobReset(IEnumerable<Guid> playerIDs, JobState state = JobState.None, string jobMessage = null)
		{
			foreach (var playerID in playerIDs)
			{
				LANPlayerStatus playerStatus;
				if (this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
				{
					playerStatus.JobState = state;
					playerStatus.JobProgress = 0;
					playerStatus.JobStateMessage = jobMessage;
				}
			}
			this.m_HasUpdated = (playerIDs.Count<Guid>() > 0);
		}
		public bool NewJobConfigure(Guid playerID, Dictionary<string, string> settings)
		{
			return this._newjob(JobType.Configure, playerID, settings);
		}
		public bool NewJobUpgrade(Guid playerID, string firmware)
		{
			return this._newjob(JobType.Upgrade, playerID, firmware);
		}
		/// <summary>
		/// Locate jobs are never canceled here. Pending jobs are only flagged, while each executing
		/// job is aborted in turn, so this call can block up to 5 s for each running job.
		/// </summary>
		public void CancelJob(IEnumerable<Guid> canceledPlayerIDs)
		{
			List<LANPlayerManager.PlayerJob> pendingJobs = this._get_pendingjob_thread_safe();
			if (pendingJobs != null)
			{
				foreach (LANPlayerManager.PlayerJob pendingJob in from x in pendingJobs
				where canceledPlayerIDs.Contains(x.PlayerUuid) && x.Type != JobType.Locate
				select x)
				{
					pendingJob.Cancel();
				}
			}
			List<LANPlayerManager.PlayerJob> executingJobs = this._get_executingjob_thread_safe();
			if (executingJobs != null)
			{
				foreach (LANPlayerManager.PlayerJob executingJob in from x in executingJobs
				where canceledPlayerIDs.Contains(x.PlayerUuid) && x.Type != JobType.Locate
				select x)
				{
					executingJob.Abort();
				}
			}
		}
		/// <summary>
		/// Same rules as the overload above, for a single player.
		/// </summary>
		public void CancelJob(Guid playerID)
		{
			List<LANPlayerManager.PlayerJob> pendingJobs = this._get_pendingjob_thread_safe();
			if (pendingJobs != null)
			{
				foreach (LANPlayerManager.PlayerJob pendingJob in pendingJobs)
				{
					if (pendingJob.PlayerUuid == playerID && pendingJob.Type != JobType.Locate)
					{
						pendingJob.Cancel();
					}
				}
			}
			List<LANPlayerManager.PlayerJob> executingJobs = this._get_executingjob_thread_safe();
			if (executingJobs != null)
			{
				foreach (LANPlayerManager.PlayerJob executingJob in from x in executingJobs
				where x.PlayerUuid == playerID && x.Type != JobType.Locate
				select x)
				{
					executingJob.Abort();
				}
			}
		}
		/// <summary>
		/// Adds a bare status for the ID and queues a Locate. Returns false when the manager is not
		/// running, the status is refused, or the job is refused.
		/// </summary>
		public bool AddPlayer(Guid id)
		{
			return this.m_Startup && !this.m_Finalizing && this._add_playerstatus(new LANPlayerStatus(id)) && this._newjob(JobType.Locate, id, null);
		}
		/// <summary>
		/// Probes the host in parallel on each of three description paths and each candidate port,
		/// and uses whichever description arrives first. The requested port goes ahead of 8080 and
		/// 80: port 9000 gives 9000, 8080 and 80 (nine probes), while 80 or 8080 keep the two-port
		/// list (six probes).
		/// </summary>
		public System.Threading.Tasks.Task<LANPlayerManualAddResult> AddPlayerAsync(string host, int port, PlayerCountExceedWarningHandler playerExceedHandler)
		{
			var ports = new List<int>
			{
				8080,
				80
			};
			string[] paths = new string[]
			{
				"/upnphost/desc.xml",
				"/xmpdesc.xml",
				"/nmpdesc.xml"
			};
			if (!ports.Contains(port))
			{
				ports.Insert(0, port);
			}
			return System.Threading.Tasks.Task.Factory.StartNew<LANPlayerManualAddResult>(delegate
			{
				// Completed by the first probe that returns a description; TrySetResult ignores
				// later successes.
				var tcs = new TaskCompletionSource<SAUpnpDeviceDescription>();
				var task = System.Threading.Tasks.Task.Factory.StartNew(delegate
				{
					var probeTasks = new List<System.Threading.Tasks.Task>();
					for (int j = 0; j < paths.Length; j++)
					{
						var path = paths[j];
						foreach (var currentPort in ports)
						{
							probeTasks.Add(System.Threading.Tasks.Task.Factory.StartNew<SAUpnpDeviceDescription>(() => UpnpDeviceParser.Parse(new Uri("http://" + host + ":" + currentPort.ToString(CultureInfo.InvariantCulture) + path))).ContinueWith(delegate(System.Threading.Tasks.Task<SAUpnpDeviceDescription> prevTask)
							{
								if (prevTask.IsCompleted && prevTask.Result != null)
								{
									tcs.TrySetResult(prevTask.Result);
								}
							}
							));
						}
					}
					System.Threading.Tasks.Task.WaitAll(probeTasks.ToArray());
				});
				// Returns as soon as one description is found or all probes have ended. If every
				// probe came back empty, the source is still incomplete and the add fails with a
				// localized warning.
				System.Threading.Tasks.Task.WaitAny(new System.Threading.Tasks.Task[]
				{
					tcs.Task,
					task
				});
				if (!tcs.Task.IsCompleted)
				{
					tcs.TrySetCanceled();
					var message = string.Format(LangManager.GetInstance().Text("Text.Warning.PlayerAddFail"), host);
					return LANPlayerManualAddResult.CreateErrorResult(message);
				}
				if (tcs.Task.Result == null)
				{
					var message = string.Format(LangManager.GetInstance().Text("Text.Warning.PlayerAddFail"), host);
					return LANPlayerManualAddResult.CreateErrorResult(message);
				}
				var playerStatus = this._upnpdesc_to_status(tcs.Task.Result);
				if (playerStatus != null)
				{
					// A status rejected by the model filter is reported as unsupported. On success
					// the entry is recorded for the manual-add history with the current time,
					// which later decides which entries are trimmed first.
					if (this._add_playerstatus(playerStatus))
					{
						this.m_ManualAddPlayerStatusMap[playerStatus.Uuid.ToString()] = new PlayerHistoryItem(playerStatus.Uuid, playerStatus.Host, playerStatus.Port, playerStatus.Name, playerStatus.Model, DateTime.Now);
						this._newjob(JobType.Locate, playerStatus.Uuid, null);
						return LANPlayerManualAddResult.CreateSuccessResult(playerStatus);
					}
					return LANPlayerManualAddResult.CreateErrorResult("The player model(" + playerStatus.Model + ") is not supported");
				}
				else
				{
					return LANPlayerManualAddResult.CreateErrorResult("The description file of player[ip=" + host + "] is wrong");
				}
			});
		}
		/// <summary>
		/// Removes the player, cancels its non-Locate jobs and raises a Remove change. Returns
		/// false when the manager is not running or the ID is unknown.
		/// </summary>
		public bool RemovePlayer(Guid playerID)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return false;
			}
			bool result = false;
			LANPlayerStatus playerStatus;
			if (this.m_PlayerStatusMap.TryRemove(playerID, out playerStatus))
			{
				result = true;
				this.CancelJob(playerID);
				this.m_HasUpdated = true;
				this.OnPlayerStatusChanged(playerID, PlayerChangeMode.Remove, playerStatus);
			}
			return result;
		}
		/// <summary>
		/// Stores the new password, marks the player Validating and queues a follow-up job by mode.
		/// None queues a Locate, and Upgrade queues an Upgrade with parameter. Export queues a
		/// Locate for a null parameter or an Export for a file dictionary. Any other mode, or an
		/// Export parameter of another type, queues nothing but still returns true after raising an
		/// Update.
		/// </summary>
		public bool SetPlayerPassword(Guid playerID, string password, PlayerActionMode mode = PlayerActionMode.None, object parameter = null)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return false;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
			{
				return false;
			}
			playerStatus.Password = password;
			playerStatus.OnlineState = OnlineState.Validating;
			if (mode == PlayerActionMode.None)
			{
				if (!this._newjob(JobType.Locate, playerID, null))
				{
					return false;
				}
			}
			else
			{
				if (mode == PlayerActionMode.Upgrade)
				{
					if (!this._newjob(JobType.Upgrade, playerID, parameter))
					{
						return false;
					}
				}
				else
				{
					if (mode == PlayerActionMode.Export)
					{
						if (parameter == null)
						{
							if (!this._newjob(JobType.Locate, playerID, null))
							{
								return false;
							}
						}
						else
						{
							if (parameter is Dictionary<string, DeviceFile> && !this._newjob(JobType.Export, playerID, parameter))
							{
								return false;
							}
						}
					}
				}
			}
			this.OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, playerStatus);
			return true;
		}
		public void SetModelFilter(DeviceType filter)
		{
			this.m_PlayerModelFilter = filter;
		}
		/// <summary>
		/// Runs once. It marks finalizing so handlers and new jobs stop, drops StatusChanged
		/// subscribers, aborts every pending and executing job and stops discovery. It then waits
		/// for both monitor threads, aborting any still alive after 5 s. Temp files are disposed
		/// and the histories saved last.
		/// </summary>
		public void Close()
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			this.m_Finalizing = true;
			this.StatusChanged = null;
			List<LANPlayerManager.PlayerJob> pendingJobs = this._get_pendingjob_thread_safe();
			if (pendingJobs != null)
			{
				foreach (LANPlayerManager.PlayerJob pendingJob in pendingJobs)
				{
					pendingJob.Abort();
				}
			}
			List<LANPlayerManager.PlayerJob> executingJobs = this._get_executingjob_thread_safe();
			if (executingJobs != null)
			{
				foreach (LANPlayerManager.PlayerJob executingJob in executingJobs)
				{
					executingJob.Abort();
				}
			}
			this._upnpDiscoverManager.Stop();
			this._upnpDiscoverManager.UpnpDiscoverDeviceFound -= new UpnpDiscoverManager.UpnpDiscoverDeviceFoundEventHandler(this._upnpDiscoverManager_UpnpDiscoverDeviceFound);
			DateTime now = DateTime.Now;
			while (this.m_OnlineMonitorThread.IsAlive || this.m_JobMonitorThread.IsAlive)
			{
				if (DateTime.Now - now > new TimeSpan(0, 0, 5))
				{
					if (this.m_OnlineMonitorThread.IsAlive)
					{
						this.m_OnlineMonitorThread.Abort();
					}
					if (this.m_JobMonitorThread.IsAlive)
					{
						this.m_JobMonitorThread.Abort();
					}
				}
				Thread.Sleep(50);
			}
			LANPlayerManager.c_RecycledBin.Dispose();
			this._save();
		}
		/// <summary>
		/// Returns a copy taken under the reader lock, or null if the lock times out, so callers
		/// can iterate without holding the lock.
		/// </summary>
		private List<LANPlayerManager.PlayerJob> _get_pendingjob_thread_safe()
		{
			List<LANPlayerManager.PlayerJob> result = null;
			try
			{
				this.m_PendingJobReadWriteLock.AcquireReaderLock(10000);
				try
				{
					result = new List<LANPlayerManager.PlayerJob>(this.m_PendingJobQueue);
				}
				finally
				{
					this.m_PendingJobReadWriteLock.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
			}
			return result;
		}
		/// <summary>
		/// Same pattern as _get_pendingjob_thread_safe, for the executing list.
		/// </summary>
		private List<LANPlayerManager.PlayerJob> _get_executingjob_thread_safe()
		{
			List<LANPlayerManager.PlayerJob> result = null;
			try
			{
				this.m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
				try
				{
					result = new List<LANPlayerManager.PlayerJob>(this.m_ExecutingJobQueue);
				}
				finally
				{
					this.m_ExecutingJobReadWriteLock.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
			}
			return result;
		}
		/// <summary>
		/// Queues a job only when all of these hold: the manager is running, the player is known,
		/// it is not Missing or InvalidPassword, and no job of the same type is pending or running
		/// for it. Locate is exempt from the state check, so it can bring such players back.
		/// Returns false on any refusal or on a lock timeout.
		/// </summary>
		private bool _newjob(JobType jobType, Guid playerID, object argument)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return false;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
			{
				return false;
			}
			if (jobType != JobType.Locate && (playerStatus.OnlineState == OnlineState.Missing || playerStatus.OnlineState == OnlineState.InvalidPassword))
			{
				return false;
			}
			if (!this._permission_add_job(jobType, playerID))
			{
				return false;
			}
			// The job takes a copy of the status fields as they are now and gets all eight
			// callbacks, which the job monitor removes later.
			var playerJob = new LANPlayerManager.PlayerJob(jobType, playerStatus.Uuid, playerStatus.Type, playerStatus.Api, playerStatus.Family, playerStatus.FirmwareVersion, playerStatus.Host, playerStatus.Port, playerStatus.Password, argument);
			playerJob.UpdatePlayerOnlineStateEvent += new LANPlayerManager.PlayerJob.UpdatePlayerOnlineStateEventHandler(this._update_player_online_state);
			playerJob.UpdatePlayerJobStateEvent += new LANPlayerManager.PlayerJob.UpdatePlayerJobStateEventHandler(this._update_player_job_state);
			playerJob.UpdatePlayerJobProgressEvent += new LANPlayerManager.PlayerJob.UpdatePlayerJobProgressEventHandler(this._update_player_job_progress);
			playerJob.UpdatePlayerJobLogEvent += new LANPlayerManager.PlayerJob.UpdatePlayerJobLogEventHandler(this._update_player_job_log);
			playerJob.PlayerSettingUpdated += new LANPlayerManager.PlayerJob.UpdatePlayerSettingsEventHandler(this.newjob_PlayerSettingUpdated);
			playerJob.UpdatePlayerPasswordEvent += new LANPlayerManager.PlayerJob.UpdatePlayerPasswordEventHandler(this._update_player_password);
			playerJob.UpdatePlayerAddressEvent += new LANPlayerManager.PlayerJob.UpdatePlayerAddressEventHandler(this._update_player_address);
			playerJob.PlayerSystemInfoUpdated += new LANPlayerManager.PlayerJob.UpdatePlayerSystemInfoEventHandler(this.newjob_PlayerSystemInfoUpdated);
			try
			{
				this.m_PendingJobReadWriteLock.AcquireWriterLock(10000);
				try
				{
					this.m_PendingJobQueue.Add(playerJob);
				}
				finally
				{
					this.m_PendingJobReadWriteLock.ReleaseWriterLock();
				}
			}
			catch (ApplicationException)
			{
				return false;
			}
			// Reports the new Pending state to status listeners.
			this._update_player_job_state(playerJob, string.Empty);
			return true;
		}
		/// <summary>
		/// The type check is a bitwise subset test against the filter. An existing entry keeps its
		/// object, password and state; only name, host, port, model and description are refreshed.
		/// Returns true for both insert and update.
		/// </summary>
		private bool _add_playerstatus(LANPlayerStatus addStatus)
		{
			if (addStatus == null)
			{
				return false;
			}
			if ((addStatus.Type & this.m_PlayerModelFilter) != addStatus.Type)
			{
				return false;
			}
			try
			{
				var playerStatus = this.m_PlayerStatusMap.AddOrUpdate(addStatus.Uuid, addStatus, delegate(Guid key, LANPlayerStatus oldValue)
				{
					oldValue.Name = addStatus.Name;
					oldValue.Host = addStatus.Host;
					oldValue.Port = addStatus.Port;
					oldValue.Model = addStatus.Model;
					oldValue.ModelDescription = addStatus.ModelDescription;
					return oldValue;
				});
				this.m_HasUpdated = true;
				this.OnPlayerStatusChanged(addStatus.Uuid, PlayerChangeMode.Update, playerStatus);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// Accepts only UDNs of the form UUID:&lt;guid&gt;. Any other prefix, or a GUID that does
		/// not parse, gives null.
		/// </summary>
		private LANPlayerStatus _upnpdesc_to_status(SAUpnpDeviceDescription desc)
		{
			LANPlayerStatus playerStatus = null;
			if (desc.Device.UDN.StartsWith("UUID:", StringComparison.OrdinalIgnoreCase))
			{
				Guid uuid;
				try
				{
					uuid = new Guid(desc.Device.UDN.Substring(5));
					playerStatus = new LANPlayerStatus(uuid);
				}
				catch (FormatException)
				{
					return null;
				}
				playerStatus.Model = desc.Device.ModelName;
				playerStatus.ModelDescription = desc.Device.ModelDescription;
				playerStatus.Host = desc.Host;
				playerStatus.Port = desc.Port;
				playerStatus.Name = desc.IANickname;
			}
			return playerStatus;
		}
		/// <summary>
		/// A lock timeout skips that duplicate check instead of refusing. The final lookup refuses
		/// players removed in the meantime.
		/// </summary>
		private bool _permission_add_job(JobType jobType, Guid playerID)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return false;
			}
			try
			{
				this.m_PendingJobReadWriteLock.AcquireReaderLock(10000);
				try
				{
					if (this.m_PendingJobQueue.Exists((LANPlayerManager.PlayerJob x) => x.PlayerUuid == playerID && x.Type == jobType))
					{
						return false;
					}
				}
				finally
				{
					this.m_PendingJobReadWriteLock.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
			}
			try
			{
				this.m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
				try
				{
					if (this.m_ExecutingJobQueue.Exists((LANPlayerManager.PlayerJob x) => x.PlayerUuid == playerID && x.Type == jobType))
					{
						return false;
					}
				}
				finally
				{
					this.m_ExecutingJobReadWriteLock.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
			}
			LANPlayerStatus playerStatus;
			return this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus);
		}
		/// <summary>
		/// Refuses when the executing list already holds more than MAX_EXECUTING_JOBS, when the
		/// same player has a non-Locate job running, or when this type's cap is reached. A running
		/// Locate does not block other jobs for its player. Job types without a case here are never
		/// started.
		/// </summary>
		private bool _permission_execute_job(LANPlayerManager.PlayerJob job)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return false;
			}
			int sameTypeJobCount = 0;
			try
			{
				this.m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
				try
				{
					if (this.m_ExecutingJobQueue.Count > LANPlayerConstant.MAX_EXECUTING_JOBS)
					{
						return false;
					}
					foreach (LANPlayerManager.PlayerJob executingJob in this.m_ExecutingJobQueue)
					{
						if (executingJob.PlayerUuid == job.PlayerUuid && executingJob.Type != JobType.Locate)
						{
							return false;
						}
						if (executingJob.Type == job.Type)
						{
							sameTypeJobCount++;
						}
					}
				}
				finally
				{
					this.m_ExecutingJobReadWriteLock.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
			}
			switch (job.Type)
			{
			case JobType.Locate:
				if (sameTypeJobCount < LANPlayerConstant.MAX_EXECUTING_LOCATE)
				{
					return true;
				}
				break;
			case JobType.Export:
				if (sameTypeJobCount < LANPlayerConstant.MAX_EXECUTING_EXPORT)
				{
					return true;
				}
				break;
			case JobType.Configure:
				if (sameTypeJobCount < LANPlayerConstant.MAX_EXECUTING_CONFIGURE)
				{
					return true;
				}
				break;
			case JobType.Upgrade:
				if (sameTypeJobCount < LANPlayerConstant.MAX_EXECUTING_UPGRADE)
				{
					return true;
				}
				break;
			case JobType.SetWAN:
				if (sameTypeJobCount < LANPlayerConstant.MAX_EXECUTING_SETWAN)
				{
					return true;
				}
				break;
			}
			return false;
		}
		/// <summary>
		/// Time since the last monitor run after which another Locate is due: 15 s for Idle, 30 s
		/// for Missing, 60 s for Online, InvalidPassword and Validating, and 5 minutes for any
		/// other state. A Missing player last checked 20 s ago is skipped.
		/// </summary>
		private bool _need_to_relocate(LANPlayerStatus status)
		{
			var sinceLastMonitor = DateTime.Now - status.LastMoniterTime;
			switch (status.OnlineState)
			{
			case OnlineState.Idle:
				return sinceLastMonitor > new TimeSpan(0, 0, 15);
			case OnlineState.Missing:
				return sinceLastMonitor > new TimeSpan(0, 0, 30);
			case OnlineState.Online:
			case OnlineState.InvalidPassword:
			case OnlineState.Validating:
				return sinceLastMonitor > new TimeSpan(0, 1, 0);
			default:
				return sinceLastMonitor > new TimeSpan(0, 5, 0);
			}
		}
		/// <summary>
		/// Any answering state refreshes LastOnlineTime. A Missing report within 2 minutes of the
		/// last answer is softened to Idle: last seen 90 s ago gives Idle, 150 s ago gives Missing.
		/// m_HasUpdated is shared and cleared only by _update_monitor, so the Update event can fire
		/// even when this call changed nothing.
		/// </summary>
		private void _update_player_online_state(Guid playerID, OnlineState state)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
			{
				return;
			}
			if (state == OnlineState.Online || state == OnlineState.InvalidPassword || state == OnlineState.Validating)
			{
				playerStatus.LastOnlineTime = DateTime.Now;
				this.m_HasUpdated = true;
			}
			if (state == OnlineState.Missing && DateTime.Now - playerStatus.LastOnlineTime <= new TimeSpan(0, 2, 0))
			{
				state = OnlineState.Idle;
				this.m_HasUpdated = true;
			}
			if (state == OnlineState.Idle && playerStatus.OnlineState == OnlineState.Validating)
			{
				this.m_HasUpdated = true;
			}
			if (playerStatus.OnlineState != state)
			{
				playerStatus.OnlineState = state;
				this.m_HasUpdated = true;
			}
			if (this.m_HasUpdated)
			{
				this.OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, playerStatus);
			}
		}
		/// <summary>
		/// Copies only the sections present in the info, and each one marks the status as updated.
		/// </summary>
		private void newjob_PlayerSystemInfoUpdated(Guid playerID, PlayerSystemInfo info)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
			{
				return;
			}
			if (info.FactoryInfo != null)
			{
				playerStatus.SerialNumber = info.FactoryInfo.SerialNumber;
				playerStatus.FactoryDefaults = info.FactoryInfo.FactoryDefaults;
				this.m_HasUpdated = true;
			}
			if (info.FirmwareInfo != null)
			{
				playerStatus.FirmwareVersion = info.FirmwareInfo.FirmwareVersion;
				this.m_HasUpdated = true;
			}
			if (info.ModelInfo != null)
			{
				playerStatus.PCB = info.ModelInfo.PCB;
				playerStatus.PCBRevision = info.ModelInfo.PCBRevision;
				this.m_HasUpdated = true;
			}
			if (this.m_HasUpdated)
			{
				this.OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, playerStatus);
			}
		}
		/// <summary>
		/// Locate jobs and empty messages are not logged. Each line starts with the local time as
		/// HH:mm:ss.
		/// </summary>
		private void _update_player_job_log(LANPlayerManager.PlayerJob job, string message)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			if (job.Type == JobType.Locate)
			{
				return;
			}
			if (string.IsNullOrEmpty(message))
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out playerStatus))
			{
				return;
			}
			playerStatus.MutableLog.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
			this.m_HasUpdated = true;
			this.OnPlayerStatusChanged(job.PlayerUuid, PlayerChangeMode.Update, playerStatus);
		}
		/// <summary>
		/// Only a changed percentage is stored and announced; Locate jobs are ignored.
		/// </summary>
		private void _update_player_job_progress(LANPlayerManager.PlayerJob job, int percentage)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			if (job.Type == JobType.Locate)
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out playerStatus))
			{
				return;
			}
			if (playerStatus.JobProgress != percentage)
			{
				playerStatus.JobProgress = percentage;
				this.m_HasUpdated = true;
				this.OnPlayerStatusChanged(job.PlayerUuid, PlayerChangeMode.Update, playerStatus);
			}
		}
		/// <summary>
		/// A changed password puts the player back to Validating.
		/// </summary>
		private void _update_player_password(Guid playerID, string password)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
			{
				return;
			}
			if (!playerStatus.Password.Equals(password))
			{
				playerStatus.Password = password;
				playerStatus.OnlineState = OnlineState.Validating;
				this.m_HasUpdated = true;
				this.OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, playerStatus);
			}
		}
		/// <summary>
		/// Host and port are compared separately. An unchanged address still raises the event when
		/// the shared flag is already set.
		/// </summary>
		private void _update_player_address(Guid playerID, string host, int port)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
			{
				return;
			}
			if (!playerStatus.Host.Equals(host))
			{
				playerStatus.Host = host;
				this.m_HasUpdated = true;
			}
			if (playerStatus.Port != port)
			{
				playerStatus.Port = port;
				this.m_HasUpdated = true;
			}
			if (this.m_HasUpdated)
			{
				this.OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, playerStatus);
			}
		}
		/// <summary>
		/// LastGetSettingsTime is stamped on every report. For 5 minutes after that, Locate jobs do
		/// not add GetSettings and GetSystemInfo.
		/// </summary>
		private void newjob_PlayerSettingUpdated(LANPlayerManager.PlayerJob job, PlayerSettingEventArgs args)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out playerStatus))
			{
				return;
			}
			if (!playerStatus.Name.Equals(args.NickName))
			{
				playerStatus.Name = args.NickName;
				this.m_HasUpdated = true;
			}
			if (!playerStatus.FirmwareVersion.Equals(args.FirmwareVersion))
			{
				playerStatus.FirmwareVersion = args.FirmwareVersion;
				this.m_HasUpdated = true;
			}
			playerStatus.LastGetSettingsTime = DateTime.Now;
			if (this.m_HasUpdated)
			{
				this.OnPlayerStatusChanged(args.PlayerID, PlayerChangeMode.Update, playerStatus);
			}
		}
		/// <summary>
		/// Copies the job state onto the status and raises PlayerJobStatusChanged only when the
		/// state differs. A new non-empty message is stored and also logged. Listeners then get a
		/// JobStatus change, followed by Done once the job is Completed, Failed or Canceled.
		/// </summary>
		private void _update_player_job_state(LANPlayerManager.PlayerJob job, string message)
		{
			if (!this.m_Startup || this.m_Finalizing)
			{
				return;
			}
			if (job.Type == JobType.Locate)
			{
				return;
			}
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out playerStatus))
			{
				return;
			}
			if (playerStatus.JobState != job.State)
			{
				playerStatus.JobState = job.State;
				this.m_HasUpdated = true;
				if (this.PlayerJobStatusChanged != null)
				{
					this.PlayerJobStatusChanged(this, new LANPlayerJobStatusEventArgs
					{
						PlayerID = job.PlayerUuid,
						Status = job.State,
						Type = job.Type
					});
				}
			}
			if (!string.IsNullOrEmpty(message) && playerStatus.JobStateMessage != message)
			{
				playerStatus.JobStateMessage = message;
				this.m_HasUpdated = true;
				this._update_player_job_log(job, message);
			}
			if (this.m_HasUpdated)
			{
				this.OnPlayerStatusChanged(job.PlayerUuid, PlayerChangeMode.JobStatus, playerStatus);
				if (job.State == JobState.Completed || job.State == JobState.Failed || job.State == JobState.Canceled)
				{
					this.OnPlayerStatusChanged(job.PlayerUuid, PlayerChangeMode.Done, playerStatus);
				}
			}
		}
		/// <summary>
		/// Writes the playlist history from every player in the map, passing each password through
		/// Cipher.DESEncryptToBase64. It then writes the manual-add history from that map's own
		/// items. Without a playlist path neither file is written, and write errors are swallowed.
		/// </summary>
		private void _save()
		{
			if (this.m_playerInfoInPlaylist == null)
			{
				return;
			}
			var playlistHistory = new PlayerHistory();
			var source = this.m_PlayerStatusMap.ToArray();
			var playerStatuses = from x in source
			select x.Value;
			foreach (var playerStatus in playerStatuses)
			{
				playlistHistory.Add(new PlayerHistoryItem(playerStatus.Uuid, playerStatus.Host, playerStatus.Port, playerStatus.Name, playerStatus.Model, Cipher.DESEncryptToBase64(playerStatus.Password)));
			}
			var xmlSerializer = new XmlSerializer(typeof(PlayerHistory));
			try
			{
				var fileStream = File.Create(this.m_playerInfoInPlaylist.FullName);
				xmlSerializer.Serialize(fileStream, playlistHistory);
				fileStream.Close();
			}
			catch (Exception)
			{
			}
			if (this.m_playerInfoManualAdd == null)
			{
				return;
			}
			var manualAddHistory = new PlayerHistory();
			try
			{
				foreach (var historyItem in this.m_ManualAddPlayerStatusMap.Values)
				{
					manualAddHistory.Add(historyItem);
				}
				var fileStream = File.Create(this.m_playerInfoManualAdd.FullName);
				xmlSerializer.Serialize(fileStream, manualAddHistory);
				fileStream.Close();
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Loads manually added players. Each non-empty UUID is merged into the status map, subject
		/// to the model filter, and its history item is recorded. A malformed UUID or a read error
		/// stops loading and returns false, keeping what was already added.
		/// </summary>
		private bool _loadManualAddPlayerInfo(ref FileInfo fInfo)
		{
			if (fInfo == null || !fInfo.Exists)
			{
				return false;
			}
			var xmlSerializer = new XmlSerializer(typeof(PlayerHistory));
			var streamReader = new StreamReader(fInfo.FullName);
			try
			{
				// DTD processing is prohibited when reading the history XML.
				var playerHistory = (PlayerHistory)xmlSerializer.Deserialize(XmlReader.Create(streamReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }));
				streamReader.Close();
				foreach (var historyItem in playerHistory.Items)
				{
					var guid = Guid.Parse(historyItem.Uuid);
					if (!(guid == Guid.Empty))
					{
						var playerStatus = new LANPlayerStatus(guid)
						{
							Name = historyItem.Name,
							Host = historyItem.Host,
							Model = historyItem.ModelName,
							Port = historyItem.Port,
							Password = Cipher.DESDecryptFromBase64(historyItem.Password)
						};
						this._add_playerstatus(playerStatus);
						this.m_ManualAddPlayerStatusMap.TryAdd(historyItem.Uuid, historyItem);
					}
				}
				int count = this.m_ManualAddPlayerStatusMap.Count;
				// Above MAX_ALLOW_PLAYERS, entries are trimmed from the manual-add list only, and
				// the players stay in the status map. Entries on the local subnet go first, then
				// the oldest by add time.
				if (count > LANPlayerConstant.MAX_ALLOW_PLAYERS)
				{
					var localIPAddress = CommonAPIs.GetLocalIPAddress();
					if (!string.IsNullOrEmpty(localIPAddress))
					{
						int excess = count - LANPlayerConstant.MAX_ALLOW_PLAYERS;
						foreach (var historyItem in this.m_ManualAddPlayerStatusMap.Values)
						{
							if (excess <= 0)
							{
								break;
							}
							// The subnet is the text before the last dot, so a.b.c.d and a.b.c.e
							// match. With a limit of 10 and 13 entries, up to three local-subnet
							// entries are removed; if fewer matched, the oldest remaining entries
							// make up the difference.
							var localSubnet = localIPAddress.Substring(0, localIPAddress.LastIndexOf('.'));
							var playerSubnet = historyItem.Host.Substring(0, historyItem.Host.LastIndexOf('.'));
							if (localSubnet.Equals(playerSubnet, StringComparison.OrdinalIgnoreCase))
							{
								PlayerHistoryItem removed;
								this.m_ManualAddPlayerStatusMap.TryRemove(historyItem.Uuid, out removed);
								excess--;
							}
						}
					}
					count = this.m_ManualAddPlayerStatusMap.Count;
					if (count > LANPlayerConstant.MAX_ALLOW_PLAYERS)
					{
						int excess = count - LANPlayerConstant.MAX_ALLOW_PLAYERS;
						var itemsByAddTime = this.m_ManualAddPlayerStatusMap.Values.ToList<PlayerHistoryItem>();
						itemsByAddTime.Sort(delegate(PlayerHistoryItem x, PlayerHistoryItem y)
						{
							return x.ManualAddTime.CompareTo(y.ManualAddTime);
						});
						foreach (var historyItem in itemsByAddTime)
						{
							if (excess <= 0)
							{
								break;
							}
							PlayerHistoryItem removed;
							this.m_ManualAddPlayerStatusMap.TryRemove(historyItem.Uuid, out removed);
							excess--;
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Same loading as _loadManualAddPlayerInfo, without recording history items or trimming.
		/// </summary>
		private bool _loadPlayerInfoInPlaylist(ref FileInfo fInfo)
		{
			if (fInfo == null || !fInfo.Exists)
			{
				return false;
			}
			var xmlSerializer = new XmlSerializer(typeof(PlayerHistory));
			var streamReader = new StreamReader(fInfo.FullName);
			try
			{
				var playerHistory = (PlayerHistory)xmlSerializer.Deserialize(XmlReader.Create(streamReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }));
				streamReader.Close();
				foreach (var historyItem in playerHistory.Items)
				{
					var guid = Guid.Parse(historyItem.Uuid);
					if (!(guid == Guid.Empty))
					{
						var playerStatus = new LANPlayerStatus(guid)
						{
							Name = historyItem.Name,
							Host = historyItem.Host,
							Model = historyItem.ModelName,
							Port = historyItem.Port,
							Password = Cipher.DESDecryptFromBase64(historyItem.Password)
						};
						this._add_playerstatus(playerStatus);
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// After a 5 s start delay, it checks every player about every 5 s (25 sleeps of 200 ms)
		/// and queues a Locate for those that are due. LastMoniterTime is stamped before queueing,
		/// so a refused job still waits a full interval.
		/// </summary>
		private void _online_monitor()
		{
			Thread.Sleep(5000);
			while (!this.m_Finalizing)
			{
				var playerStatuses = (from x in this.m_PlayerStatusMap
				select x.Value).ToList<LANPlayerStatus>();
				foreach (var playerStatus in playerStatuses)
				{
					if ((playerStatus.Type & this.m_PlayerModelFilter) == playerStatus.Type && this._need_to_relocate(playerStatus))
					{
						playerStatus.LastMoniterTime = DateTime.Now;
						this._newjob(JobType.Locate, playerStatus.Uuid, null);
					}
				}
				for (int i = 0; i < 25; i++)
				{
					if (this.m_Finalizing)
					{
						return;
					}
					Thread.Sleep(200);
				}
			}
		}
		/// <summary>
		/// Coalesces change notices. When the dirty flag is set, it is cleared and StatusChanged
		/// fires once; the next notice then waits about 1.4 s (7 sleeps of 200 ms) plus the regular
		/// 200 ms tick.
		/// </summary>
		private void _update_monitor()
		{
			while (!this.m_Finalizing)
			{
				if (this.m_HasUpdated && this.StatusChanged != null)
				{
					this.m_HasUpdated = false;
					this.StatusChanged(this, new EventArgs());
					for (int i = 0; i < 7; i++)
					{
						if (this.m_Finalizing)
						{
							break;
						}
						Thread.Sleep(200);
					}
				}
				Thread.Sleep(200);
			}
		}
		/// <summary>
		/// Runs every 200 ms. First it drops executing jobs that are finished, failed or canceled
		/// (every one while finalizing) and unhooks their callbacks. Then it removes canceled
		/// pending jobs and starts the first pending job that _permission_execute_job allows. At
		/// most one job starts per cycle, so ten ready jobs need at least 1.8 s to all start. The
		/// loop ends after a cycle that sees m_Finalizing.
		/// </summary>
		private void _job_monitor()
		{
			while (true)
			{
				var excutingJobtoRemove = new List<LANPlayerManager.PlayerJob>();
				try
				{
					this.m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
					try
					{
						foreach (var executingJob in this.m_ExecutingJobQueue)
						{
							if (this.m_Finalizing || executingJob.State == JobState.Canceled || executingJob.State == JobState.Completed || executingJob.State == JobState.Failed)
							{
								// Abort returns at once for a job whose thread has ended; during
								// shutdown it waits up to 5 s for each running job.
								executingJob.Abort();
								executingJob.UpdatePlayerOnlineStateEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerOnlineStateEventHandler(this._update_player_online_state);
								executingJob.UpdatePlayerJobStateEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerJobStateEventHandler(this._update_player_job_state);
								executingJob.UpdatePlayerJobProgressEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerJobProgressEventHandler(this._update_player_job_progress);
								executingJob.UpdatePlayerJobLogEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerJobLogEventHandler(this._update_player_job_log);
								executingJob.PlayerSettingUpdated -= new LANPlayerManager.PlayerJob.UpdatePlayerSettingsEventHandler(this.newjob_PlayerSettingUpdated);
								executingJob.UpdatePlayerPasswordEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerPasswordEventHandler(this._update_player_password);
								executingJob.UpdatePlayerAddressEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerAddressEventHandler(this._update_player_address);
								executingJob.PlayerSystemInfoUpdated -= new LANPlayerManager.PlayerJob.UpdatePlayerSystemInfoEventHandler(this.newjob_PlayerSystemInfoUpdated);
								excutingJobtoRemove.Add(executingJob);
							}
						}
						if (excutingJobtoRemove.Count > 0)
						{
							// The held reader lock is upgraded for the removal and restored
							// afterwards.
							var lockCookie = this.m_ExecutingJobReadWriteLock.UpgradeToWriterLock(10000);
							try
							{
								this.m_ExecutingJobQueue.RemoveAll((LANPlayerManager.PlayerJob x) => excutingJobtoRemove.Contains(x));
							}
							finally
							{
								this.m_ExecutingJobReadWriteLock.DowngradeFromWriterLock(ref lockCookie);
							}
						}
					}
					finally
					{
						this.m_ExecutingJobReadWriteLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException)
				{
				}
				var pendingJobtoRemove = new List<LANPlayerManager.PlayerJob>();
				try
				{
					this.m_PendingJobReadWriteLock.AcquireReaderLock(10000);
					try
					{
						foreach (var pendingJob in this.m_PendingJobQueue)
						{
							if (pendingJob.State == JobState.Canceled)
							{
								pendingJobtoRemove.Add(pendingJob);
								pendingJob.UpdatePlayerOnlineStateEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerOnlineStateEventHandler(this._update_player_online_state);
								pendingJob.UpdatePlayerJobStateEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerJobStateEventHandler(this._update_player_job_state);
								pendingJob.UpdatePlayerJobProgressEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerJobProgressEventHandler(this._update_player_job_progress);
								pendingJob.UpdatePlayerJobLogEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerJobLogEventHandler(this._update_player_job_log);
								pendingJob.PlayerSettingUpdated -= new LANPlayerManager.PlayerJob.UpdatePlayerSettingsEventHandler(this.newjob_PlayerSettingUpdated);
								pendingJob.UpdatePlayerPasswordEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerPasswordEventHandler(this._update_player_password);
								pendingJob.UpdatePlayerAddressEvent -= new LANPlayerManager.PlayerJob.UpdatePlayerAddressEventHandler(this._update_player_address);
								pendingJob.PlayerSystemInfoUpdated -= new LANPlayerManager.PlayerJob.UpdatePlayerSystemInfoEventHandler(this.newjob_PlayerSystemInfoUpdated);
							}
							else
							{
								// Lock order here is pending, then executing:
								// _permission_execute_job and the add below both take the
								// executing lock while the pending reader lock is held.
								if (this._permission_execute_job(pendingJob))
								{
									this.m_ExecutingJobReadWriteLock.AcquireWriterLock(10000);
									try
									{
										this.m_ExecutingJobQueue.Add(pendingJob);
									}
									finally
									{
										this.m_ExecutingJobReadWriteLock.ReleaseWriterLock();
									}
									pendingJobtoRemove.Add(pendingJob);
									this._execute_job(pendingJob);
									// Stop after starting one job, so each cycle starts at most
									// one.
									break;
								}
							}
						}
						if (pendingJobtoRemove.Count > 0)
						{
							var lockCookie = this.m_PendingJobReadWriteLock.UpgradeToWriterLock(10000);
							try
							{
								this.m_PendingJobQueue.RemoveAll((LANPlayerManager.PlayerJob x) => pendingJobtoRemove.Contains(x));
							}
							finally
							{
								this.m_PendingJobReadWriteLock.DowngradeFromWriterLock(ref lockCookie);
							}
						}
					}
					finally
					{
						this.m_PendingJobReadWriteLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException)
				{
				}
				if (this.m_Finalizing)
				{
					break;
				}
				Thread.Sleep(200);
			}
		}
		/// <summary>
		/// Builds the step list for a job that has just moved to the executing queue, then starts
		/// the job. If the player was removed in the meantime, the job is canceled.
		/// </summary>
		private void _execute_job(LANPlayerManager.PlayerJob job)
		{
			LANPlayerStatus playerStatus;
			if (!this.m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out playerStatus))
			{
				job.Cancel();
				return;
			}
			if (job.Type == JobType.SetWAN)
			{
				job.AddTask(LANPlayerManager.Task.CreateSetWAN());
			}
			else
			{
				if (job.Type == JobType.Locate)
				{
					job.AddTask(LANPlayerManager.Task.CreateLocate());
					// GetSettings and GetSystemInfo are added only when settings were last read
					// more than 5 minutes ago.
					if (DateTime.Now - playerStatus.LastGetSettingsTime > new TimeSpan(0, 5, 0))
					{
						job.AddTask(LANPlayerManager.Task.CreateGetSettings());
						job.AddTask(LANPlayerManager.Task.CreateGetSystemInfo());
					}
				}
				else
				{
					if (job.Type == JobType.Export)
					{
						// Copied so that adding syncing files does not change the caller's
						// dictionary.
						var files = new Dictionary<string, DeviceFile>((Dictionary<string, DeviceFile>)job.Argument);
						job.AddTask(LANPlayerManager.Task.CreatePreAction());
						switch (playerStatus.Family)
						{
						// EchoG1: stop playback first, then mirror the files with deletions before
						// uploads.
						case DeviceHardwareFamily.EchoG1:
							job.AddTask(LANPlayerManager.Task.CreateStopOfStopThen());
							job.AddTask(LANPlayerManager.Task.CreateRollCallStopThen(files));
							break;
						// EchoP1: the syncing content joins the export and is also played first
						// through StopOfStopThen.
						case DeviceHardwareFamily.EchoP1:
							foreach (var syncingContent in this.m_PlayerSyncingContent[DeviceHardwareFamily.EchoP1])
							{
								files.Add(syncingContent.Key, syncingContent.Value);
							}
							job.AddTask(LANPlayerManager.Task.CreateStopOfStopThen(this.m_PlayerSyncingContent[DeviceHardwareFamily.EchoP1]));
							job.AddTask(LANPlayerManager.Task.CreateRollCallStopThen(files));
							break;
						// EchoP2: the stop-then path is used only when index.smil asks for a
						// different renderer than the one last recorded for this player; otherwise
						// the files are synced while playback continues.
						case DeviceHardwareFamily.EchoP2:
						{
							bool rendererSwitched = false;
							foreach (var exportFile in files)
							{
								if (exportFile.Value.Name == "index.smil")
								{
									var rendererMetaName = "adapi:renderer";
									var currentRenderer = string.Empty;
									if (playerStatus.MutableJobProperty.ContainsKey(rendererMetaName))
									{
										currentRenderer = playerStatus.MutableJobProperty[rendererMetaName];
									}
									var requestedRenderer = string.Empty;
									// Reads the content of every renderer meta tag in the local
									// index.smil. The last value that matches one of the two known
									// switches wins, and no match leaves an empty request.
									string[] rendererContents = Xml.QuickGetNodesAttribute(exportFile.Key, "/smil/head/meta[@name='" + rendererMetaName + "']", "content");
									for (int i = 0; i < rendererContents.Length; i++)
									{
										var content = rendererContents[i];
										if (content.Equals(Meta.Switch2QT().Content) || content.Equals(Meta.Switch2V2().Content))
										{
											requestedRenderer = content;
										}
									}
									// The same renderer as recorded, both empty included, means no
									// switch; break leaves rendererSwitched false.
									if (requestedRenderer.Equals(currentRenderer))
									{
										break;
									}
									foreach (var syncingContent in this.m_PlayerSyncingContent[DeviceHardwareFamily.EchoP1])
									{
										files.Add(syncingContent.Key, syncingContent.Value);
									}
									job.AddTask(LANPlayerManager.Task.CreateStopOfStopThen(this.m_PlayerSyncingContent[DeviceHardwareFamily.EchoP1]));
									job.AddTask(LANPlayerManager.Task.CreateRollCallStopThen(files));
									// Records the requested renderer, so the next export with the
									// same index.smil takes the PlayAnd path.
									playerStatus.MutableJobProperty[rendererMetaName] = requestedRenderer;
									rendererSwitched = true;
									break;
								}
							}
							if (!rendererSwitched)
							{
								job.AddTask(LANPlayerManager.Task.CreateRollCallPlayAnd(files));
							}
							break;
						}
						default:
							// Other families sync while playback continues.
							job.AddTask(LANPlayerManager.Task.CreateRollCallPlayAnd(files));
							break;
						}
						// Every export ends with a plain login check.
						job.AddTask(LANPlayerManager.Task.CreatePostAction());
					}
					else
					{
						if (job.Type == JobType.Configure)
						{
							var settings = (Dictionary<string, string>)job.Argument;
							// Settings are sent only to Adapi20Console players; every Configure
							// job then reads the settings back.
							if (playerStatus.Api == DeviceApi.Adapi20Console)
							{
								job.AddTask(LANPlayerManager.Task.CreateConfig(settings));
							}
							job.AddTask(LANPlayerManager.Task.CreateGetSettings());
						}
						else
						{
							if (job.Type == JobType.Upgrade)
							{
								var firmware = (string)job.Argument;
								// A missing firmware path cancels the job before any step runs.
								if (firmware == null)
								{
									job.Cancel();
									return;
								}
								// For Xmp2 and Adapi20Console, the package is sent as __update.pkg
								// together with a task file built from
								// FirmwareUpdate.AutoCreateMd5 (no retry interval, empty target
								// version) and an update SMIL whose server metadata points the
								// player to that task file.
								if (playerStatus.Api == DeviceApi.Xmp2 || playerStatus.Api == DeviceApi.Adapi20Console)
								{
									var packageFile = new DeviceFile("", "__update.pkg", FileType.Media);
									var adapi2Task = FirmwareUpdate.AutoCreateMd5(firmware);
									adapi2Task.RetryInterval = -1;
									adapi2Task.Version.ApplyIf = FirmwareUpdateApplyIf.SignRemoteCheckOnly;
									adapi2Task.Version.Version = "";
									adapi2Task.Source = packageFile.Name;
									var taskFile = new DeviceFile("", "__update_" + adapi2Task.Id + ".tsk", FileType.Media);
									// The temp files are named after the player, so upgrades of
									// different players get separate files.
									var taskTempFile = LANPlayerManager.c_RecycledBin.AutoCreateTempFile(job.PlayerUuid + "-" + taskFile.Name);
									var taskSchedule = new TaskSchedule();
									taskSchedule.TimedTaskList.AddTask(adapi2Task);
									Xml.SerializeToXml(taskSchedule, taskTempFile.FullName, "http://schemas.adfotain.org/adapi-1.0");
									string taskDownloadSite = taskFile.Name;
									// Xmp2 needs absolute URIs under its local content base for
									// both the package source and the task download site;
									// Adapi20Console uses the bare file names.
									if (playerStatus.Api == DeviceApi.Xmp2)
									{
										adapi2Task.Source = packageFile.ResolveBaseUri(new Uri(XmpApi.LocalContentBaseUri)).AbsoluteUri;
										taskDownloadSite = taskFile.ResolveBaseUri(new Uri(XmpApi.LocalContentBaseUri)).AbsoluteUri;
									}
									var smilFile = new DeviceFile("", "__update.smil", FileType.Media);
									var smilTempFile = LANPlayerManager.c_RecycledBin.AutoCreateTempFile(job.PlayerUuid + "-" + smilFile.Name);
									var adapiSmil = new AdapiSmil();
									var server = new Server();
									server.Name = "Manager Express";
									server.Version = typeof(LANPlayerManager).Assembly.GetName().Version.ToString();
									server.AddSubsciption(ServerSubscriptionType.TaskDownloadSite, taskDownloadSite, ServerSubscriptionMethod.AsyncPullDynamic);
									adapiSmil.Header.Metadatas.Add(server);
									adapiSmil.Header.Add(Meta.WithoutSwitchDisplayDriver());
									Xml.SerializeToXml(adapiSmil, smilTempFile.FullName);
									// EchoP1 first stops, uploads its syncing files with two
									// retries each, and plays the syncing SMIL in the background,
									// or __sync.smil when none of the files ends in .smil.
									if (playerStatus.Family == DeviceHardwareFamily.EchoP1)
									{
										job.AddTask(LANPlayerManager.Task.CreateStop());
										if (this.m_PlayerSyncingContent.ContainsKey(DeviceHardwareFamily.EchoP1))
										{
											var syncSmilFile = new DeviceFile("", "__sync.smil", FileType.Media);
											foreach (var syncingContent in this.m_PlayerSyncingContent[DeviceHardwareFamily.EchoP1])
											{
												job.AddTask(LANPlayerManager.Task.CreateUpload(syncingContent.Key, syncingContent.Value, 2, false));
												if (syncingContent.Value.Name.EndsWith(".smil", StringComparison.OrdinalIgnoreCase))
												{
													syncSmilFile = syncingContent.Value;
												}
											}
											job.AddTask(LANPlayerManager.Task.CreatePlayCunstom(syncSmilFile, true));
										}
									}
									// Order: upload package, SMIL and task file; stop; play the
									// update SMIL; wait for the update; wait up to 150 s for the
									// reboot; read settings back; delete the three update files.
									job.AddTask(LANPlayerManager.Task.CreateUpload(firmware, packageFile, 2, false));
									job.AddTask(LANPlayerManager.Task.CreateUpload(smilTempFile.FullName, smilFile, 2, false));
									job.AddTask(LANPlayerManager.Task.CreateUpload(taskTempFile.FullName, taskFile, 2, false));
									job.AddTask(LANPlayerManager.Task.CreateStop());
									job.AddTask(LANPlayerManager.Task.CreatePlayCunstom(smilFile, true));
									job.AddTask(LANPlayerManager.Task.CreateUpgrade((string)job.Argument));
									job.AddTask(LANPlayerManager.Task.CreateReboot(150, false, playerStatus.Host));
									job.AddTask(LANPlayerManager.Task.CreateGetSettings());
									job.AddTask(LANPlayerManager.Task.CreateDelete(new DeviceFile[]
									{
										smilFile,
										taskFile,
										packageFile
									}));
								}
								else
								{
									// Other APIs only wait for the update, the reboot and a
									// settings read.
									job.AddTask(LANPlayerManager.Task.CreateUpgrade((string)job.Argument));
									job.AddTask(LANPlayerManager.Task.CreateReboot(150, false, playerStatus.Host));
									job.AddTask(LANPlayerManager.Task.CreateGetSettings());
								}
							}
							else
							{
								// Any other job type returns without starting the job.
								return;
							}
						}
					}
				}
			}
			job.ExecuteAsync();
		}
	}
}
