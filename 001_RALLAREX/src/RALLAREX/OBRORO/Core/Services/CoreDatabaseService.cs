using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Services.Data;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core.Interfaces;
using SymeFen.Data;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALLAREX.OBRORO.Core.Services.DB;
using RALLAREX.OBRORO.Core.Services.Helpers;

namespace RALLAREX.OBRORO.Core.Services
{
	public class CoreDatabaseService
	{
		private SendQueueTable _SendQueueTable = null;
		private MessageTable _MessageTable = null;
		private CallInformationTable _CallInformationTable = null;
		private CallOfferTable _CallOfferTable = null;

		static CoreDatabaseService()
		{
			// The database is encrypted with SQLite3MC. sqlite-net sets the plain SQLite provider
			// when it starts, so it is started first and the SQLite3MC provider set after it.
			new SQLiteConnection(":memory:").Dispose();
			SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());
		}

		public CoreDatabaseService()
		{
		}

		public string EncryptionKey { get; set; }

		public void MaintainDatabase(bool shouldDelete, string encryptionKey)
		{
			var path = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().DatabasePath;
			var fileStore = SimpleIoc.Default.GetInstance<IFileStore>();
			var analytics = SimpleIoc.Default.GetInstance<Symefen.Mobile.Analytics.IAnalyticsService>();

			if (DatabaseFileExists())
			{
				if (shouldDelete)
				{
					try
					{
						DeleteDatabase(path);

						analytics.Checkpoint("Database has been deleted locally per shouldDelete flag.");
					}
					catch (Exception ex)
					{
						analytics.TrackException("Delete database per shouldDelete flag failed", ex);

						// if we cannot remove the database, throw and fail
						throw;
					}
				}
				else
				{
					// check for upgrades here
					var connectOk = false;
					var migrationAttempted = false;
					try
					{
						CompactDatabase(encryptionKey, path);
						connectOk = true;
					}
					catch (SQLiteException ex)
					{
						if (ex.Result == SQLite3.Result.NonDBFile)
						{
							migrationAttempted = true;
						}
						else
							analytics.TrackException("CompactDatabase Failed, will be re-creating", ex);
					}
					catch (Exception ex)
					{
						analytics.TrackException("CompactDatabase Failed, will be re-creating", ex);
					}

					if (migrationAttempted)
					{
						// Since SQLCipher 3.x has been put in via a previous versuib of OBRORO
						// a migration from legacy SQLCipher 3.x->4.x is required before proceeding.
						// https://www.zetetic.net/sqlcipher/sqlcipher-api/#cipher_migrate
						try
						{
							analytics.Checkpoint("Starting database migration");

							MigrateDatabase(encryptionKey, path);
							// Perform compaction at the same time.
							CompactDatabase(encryptionKey, path);
							connectOk = true;

							analytics.Checkpoint("Database migration successful");
						}
						catch (Exception ex)
						{
							analytics.TrackException("Migration Failed, will be re-creating", ex);
						}
					}


					// Migration successful could have failed.
					if (!connectOk)
					{
						try
						{
							DeleteDatabase(path);

							analytics.Checkpoint("Database has been deleted locally.");
						}
						catch (Exception ex)
						{
							analytics.TrackException("Delete database failed after migration failed too.", ex);

							// if we cannot remove the database, throw and fail
							throw;
						}
					}
				}
			}
		}

		private void DeleteDatabase(string path)
		{
			// sqlite-net-pcl caches connections to databases, so we need to kill them to avoid sqlite complaining about a file handle open by another process
			// in our case, the same app
			BaseDatabaseTable<SendQueueItem>.KillConnection();
			BaseDatabaseTable<MessageItem>.KillConnection();
			BaseDatabaseTable<CallInformationItem>.KillConnection();
			BaseDatabaseTable<CallOfferItem>.KillConnection();

			_SendQueueTable = null;
			_MessageTable = null;
			_CallInformationTable = null;

			File.Delete(path);
		}
		
		private void MigrateDatabase(string encryptionKey, string path)
		{
			using (var connection = new SQLiteConnection(new SQLiteConnectionString(path, true, encryptionKey, null, con =>
			{
				con.ExecuteScalar<int>("PRAGMA cipher_migrate");
			})))
			{
				connection.Close();
			}
		}

		private void CompactDatabase(string encryptionKey, string path)
		{
			var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();

			using (var connection = new SQLiteConnection(new SQLiteConnectionString(path, true, encryptionKey)))
			{
				// Needs to be performed each attempted connection.
				connection.ExecuteScalar<int>($"PRAGMA cipher_license = '{SQLCipherKey.KEY}';");

				//Delete messages more than 7 days old
				var deleteMessagesSql = "DELETE FROM messages WHERE ObroroLocalTimeUTC < ?";

				var cmd = connection.CreateCommand(deleteMessagesSql, DateTime.UtcNow.AddDays(-7));
				cmd.ExecuteNonQuery();


				//Compact the database file periodically which is entirely dependent on how often the application runs.
				var lastMaintained = settings.DatabaseLastMaintainedDate;
				var maintenanceDue = DateTime.Now.Date.Subtract(lastMaintained.Date).TotalDays > 7;

				if (lastMaintained.Date != DateTime.MinValue.Date && maintenanceDue)
				{
					connection.CreateCommand("VACUUM;").ExecuteNonQuery();
				}

				connection.Close();

				if (maintenanceDue)
					settings.DatabaseLastMaintainedDate = DateTime.Now;
			}
		}

		public void InitializeDatabase()
		{
			BaseDatabaseTable<SendQueueItem>.KillConnection();
			_SendQueueTable = new SendQueueTable();
			_MessageTable = new MessageTable();
			_CallInformationTable = new CallInformationTable();
		}

		public bool TryDecryptDatabase(string encryptionKey, int attempts)
		{
			var path = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().DatabasePath;
			var analytics = SimpleIoc.Default.GetInstance<Symefen.Mobile.Analytics.IAnalyticsService>();

			for (int i = 0; i < attempts; i++)
			{
				try
				{
					using (var connection = new SQLiteConnection(new SQLiteConnectionString(path, true, encryptionKey)))
					{
						// Needs to be performed each attempted connection.
						connection.ExecuteScalar<int>($"PRAGMA cipher_license = '{SQLCipherKey.KEY}';");
						// Trigger an expensive call to check DB contents can be decrypted.
						connection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master");
						
						connection.Close();

						return connection != null;
					}
				}
				catch (SQLiteException ex)
				{
					if (ex.Result == SQLite3.Result.NonDBFile)
					{
						//log to analytics wrong encryption key
						analytics.Checkpoint("Failed to decrypt database due to invalid key");

						return false;
					}
					analytics.TrackException("TryDecryptDatabase", ex, new Dictionary<string, string>() { { "RetryCount", i.ToString() } });
				}
				catch (Exception ex)
				{
					analytics.TrackException("TryDecryptDatabase", ex, new Dictionary<string, string>() { { "RetryCount", i.ToString() } });
				}
			}
			analytics.Checkpoint("Failed to decrypt database to to max attempts reached");

			return false;
		}

		public bool DatabaseFileExists()
		{
			var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
			return File.Exists(settings.DatabasePath);
		}

		public SendQueueTable SendQueueTable
		{
			get
			{
				if (_SendQueueTable == null)
					_SendQueueTable = new SendQueueTable();

				return _SendQueueTable;
			}
		}

		public MessageTable MessageTable
		{
			get
			{
				if (_MessageTable == null)
					_MessageTable = new MessageTable();

				return _MessageTable;
			}
		}

		public CallInformationTable CallInformationTable
		{
			get
			{
				if (_CallInformationTable == null)
					_CallInformationTable = new CallInformationTable();

				return _CallInformationTable;
			}
		}

		public CallOfferTable CallOfferTable
		{
			get
			{
				if (_CallOfferTable == null)
					_CallOfferTable = new CallOfferTable();

				return _CallOfferTable;
			}
		}
	}
}
