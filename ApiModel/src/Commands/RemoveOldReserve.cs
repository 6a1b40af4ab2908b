/*
 * Scheduled commands that each run one maintenance or playback action against the shared
 * ApplicationContext, fetching the Database, Logs, settings, player or downloader from it. Arg
 * carries input for the commands that read it, and most Execute bodies run on the thread pool via
 * Task.Run. Track cleanup goes through Track.Delete or direct row deletes. ResetActivation chains
 * into RemoveUnusedReserv, so track rows whose files vanished with the app folder are purged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLiteNetExtensionsAsync.Extensions;

namespace ApiModel.Commands
{
	public class RemoveOldReserve : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return true;
			}
		}

		public Task Execute(ApplicationContext context)
		{
			return Task.Run (async () => 
				{
					// Arg is a number of days: with Arg "3", every track whose Downloaded stamp is
					// more than three days before now is selected.
					int removeTimeout = Convert.ToInt32(Arg);
					DateTime dt = DateTime.Now.AddDays (-removeTimeout);
					Database db = context.Get<Database>();
					var list = await db.Table<Track>().Where(t => t.Downloaded < dt).ToListAsync();
					foreach(var track in list)
					{
						 // Each deletion has its own try block, so a failing track is logged and
						 // the loop moves on to the rest.
						 try
						 {
							 await track.Delete(db);
						     context.Get<Logs> ().Info (this.GetType ().Name, string.Format ("{0} deleted", track.LocalFileName));
						 }
						 catch(Exception ex)
						 {
							 context.Get<Logs>().Error (this.GetType().Name, string.Format("Не удалось удалить трек : {0} : {1}", track.LocalFileName, ex.Message));
						 }
					}
				});
		}

		public override string ToString ()
		{
			return "Удалить весь резерв";
		}
	}

	public class RemoveAllReserve : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return true;
			}
		}

		public Task Execute(ApplicationContext context)
		{
			return Task.Run (async () => 
				{					
					Database db = context.Get<Database>();
					var list = await db.Table<Track>().ToListAsync();
					foreach(var track in list)
					{
						try
						{
							await track.Delete(db);
							context.Get<Logs> ().Info (this.GetType ().Name, string.Format ("{0} deleted", track.LocalFileName));
						}
						catch(Exception ex)
						{
							context.Get<Logs>().Error (this.GetType().Name, string.Format("Не удалось удалить трек : {0} : {1}", track.LocalFileName, ex.Message));
						}
					}
				});
		}

		public override string ToString ()
		{
			return "Удалить весь резерв";
		}
	}

	public class ResetActivation : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return false;
			}
		}

		public async Task Execute(ApplicationContext context)
		{
			// Guid is cleared and saved before the folder is removed, so the reset is stored even
			// if Directory.Delete fails; any error from it is swallowed.
			context.Get<AppSettings> ().Guid = null;
			context.Get<AppSettings> ().Save ();
			try{
				System.IO.Directory.Delete (context.AppFolder, true);
			}
			catch 
			{

			}
			// Logs are cleared first, then RemoveUnusedReserv runs; with the app folder gone, it
			// drops every track row whose file no longer exists.
			var cmd = new RemoveUnusedReserv ();
			await context.Get<Database> ().DeleteAllAsync<LogRecord> ();
			await cmd.Execute (context);
		}			

		public override string ToString ()
		{
			return "Сброс активации";
		}
	}


	public class TrackPlay : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return true;
			}
		}

		public Task Execute(ApplicationContext context)
		{
			return Task.Run (async () => {
				Database db = context.Get<Database>();
				// Arg must parse as an integer track id, otherwise int.Parse throws and the task
				// faults.
				int trackId = int.Parse(Arg.ToString());
				Track track = await db.Table<Track>().Where(tr => tr.Id == trackId).FirstOrDefaultAsync();
				// A row whose file is missing is stale: it is removed and the track is fetched
				// again.
				if(track != null && !System.IO.File.Exists(track.LocalFileName))
				{
					await db.DeleteAsync(track);
					track = null;
				}

				if(track == null)
				{
					try
					{
						track = await context.Get<TracksDownloadController>().DownloadTrackById(trackId);
					}
					catch(TrackExistsException ex)
					{
						// The downloader reports an already present track through this exception,
						// which carries that track for reuse.
						track = ex.Track;
					}
					catch(Exception ex)
					{
						context.Get<Logs>().Error("TrackPlayCommand", string.Format("Ошибка получения трека : {0} : {1}", Arg, ex.Message));
						return;
					}

					// When the downloader returns a track under another id, a new row is stored
					// for the requested id, sharing the same file: asking for 42 and getting 17
					// inserts Track 42 pointing at 17's file.
					if(track.Id != trackId)
					{
						track = new Track{Id = trackId, Downloaded = DateTime.Now, LocalFileName = track.LocalFileName};
						await context.Get<Database>().InsertAsync(track);
					}
				}

				if(track != null)
				{
					context.Get<AudioPlayer>().PlayRols(new IRol[]{track});
				}
			});
		}

		public override string ToString ()
		{
			return string.Format ("Играть трек : {0}", Arg);
		}
	}

	public class RemoveUnusedReserv : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return false;
			}
		}

		public async Task Execute(ApplicationContext context)
		{
			Database db = context.Get<Database>();
			// Two passes: rows whose file is missing are deleted with their children, and the
			// paths that survive are collected for the folder sweep below.
			var tracks = await db.Table<Track>().ToListAsync();
			List<string> filesInDb = new List<string>();

			foreach(var track in tracks)
			{
				if(!System.IO.File.Exists(track.LocalFileName))
				{
					await db.DeleteAsync(track, true);
					context.Get<Logs>().Info (this.GetType().Name, string.Format ("{0} deleted : File not found", track.LocalFileName));
				}
				else
				{
					filesInDb.Add(track.LocalFileName);
				}
			}

			var trackTags = await db.Table<TrackTag>().Where(tt => tt.TrackId == null).ToListAsync();
			await db.DeleteAllAsync (trackTags);

			string path = System.IO.Path.Combine (context.AppFolder, "Reserv");
			if (System.IO.Directory.Exists(path))
			{
				// Files in the Reserv folder are matched by exact full-path string against
				// LocalFileName; any file not referenced by a surviving row is deleted, and
				// failures to delete are ignored.
				foreach(string f in System.IO.Directory.GetFiles(path).Where(s => !filesInDb.Contains(s)).ToList())
				{
					try
					{
						System.IO.File.Delete(f);
						context.Get<Logs>().Info (this.GetType().Name, string.Format ("{0} deleted : File not in base", f));
					}
					catch
					{

					}
				}				
			}
		}
	}

	public class ClearLogs : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return false;
			}
		}

		public Task Execute(ApplicationContext context)
		{
			return Task.Run (() =>
				{
					// Task.Run unwraps the returned task, so the command completes only when the
					// log rows are deleted.
					return context.Get<Database>().DeleteAllAsync<LogRecord>();
				});
		}

		public override string ToString ()
		{
			return "Очистить логи";
		}	
	}

	public class RestartApp : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return false;
			}
		}

		public Task Execute(ApplicationContext context)
		{
			return Task.Run(()=>{
				// The 100 ms pause comes before the restart call and runs on a pool thread, not on
				// the caller's thread.
				Task.Delay(100).Wait();
				context.Get<IApplicationManager>().restart();
				});
		}

		public override string ToString ()
		{
			return "Перезагрузить приложение";
		}	
	}

	public class ResumePlay : IScheduleCommand
	{
		public object Arg { set; get; }

		public bool HasArg {
			get {
				return false;
			}
		}

		public override string ToString ()
		{
			return "Возобновить проигрывание";
		}	

		public Task Execute(ApplicationContext context)
		{
			return Task.Run (() => context.Get<AudioPlayer> ().ResumePlay ());
		}
	}
}
