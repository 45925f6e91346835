/*
 * Runs a timed background job that pushes SCIM users and groups held by the provider to the
 * Briritor system over a REST client. StartAsync builds a timer aligned to the next clock boundary
 * of the configured interval, and each tick calls DoWork. DoWork loads or creates the persisted
 * run state, checks whether the schedule is enabled and re-aligns the timer if the configuration
 * was flagged as changed. It then connects, collects recently modified users and all groups, and
 * sends users, groups and the mapping upgrade in that order. StopAsync halts the timer and Dispose
 * releases it.
 */
using System.Globalization;
using Briritor.SCIM.Service.Code.Helpers;
using Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService.Briritor;
using Briritor.SCIM.Service.Code.SCIM.Provider;
using Briritor.SCIM.Service.Data;
using Briritor.SCIM.Service.Models.SCIM;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService;

public class ScheduledService : IHostedService, IDisposable
{
	/// <summary>
	/// Count of finished synchronisation runs, incremented with Interlocked at the end of each
	/// successful pass through the update steps.
	/// </summary>
	private int _executionCount;
	private readonly ILogger<ScheduledService> _logger;
	private Timer? _timer;
	private readonly BriritorSyncConfiguration _syncConfiguration;
	private readonly ScimProvider _provider;
	private readonly ScimMappingUser _userMappings;
	private readonly UserNameMigration _userNameMigrationConfig;
	private readonly ScimMappingGroups _groupsMappingConfig;
	private readonly ScimDataDbContext _dbContext;
	private bool _scimInitialRun;
	/// <summary>
	/// Lower bound for a user's LastModified. This is the same date written into a new config row,
	/// so until a stored value replaces it every user passes the filter.
	/// </summary>
	private DateTime _scimRunFilter = DateTime.Parse("1753-01-01 00:00:00", CultureInfo.InvariantCulture);

	public ScheduledService(ILogger<ScheduledService> logger, BriritorSyncConfiguration syncConfiguration,
		ScimProvider provider, ScimMappingUser userMappings, UserNameMigration userNameMigrationConfig,
		ScimMappingGroups groupsMappingConfig, IServiceProvider serviceProvider)
	{
		_logger = logger;
		_syncConfiguration = syncConfiguration;
		_provider = provider;
		_userMappings = userMappings;
		_userNameMigrationConfig = userNameMigrationConfig;
		_groupsMappingConfig = groupsMappingConfig;
		//keep context over life of service to speedup
		var scope = serviceProvider.CreateAsyncScope();
		// The context comes from a scope created here and kept for the service's lifetime, so
		// every timer tick shares this one ScimDataDbContext instance.
		_dbContext = scope.ServiceProvider.GetRequiredService<ScimDataDbContext>();
	}

	/// <summary>
	/// Creates the timer with a first due time equal to the gap to the next aligned boundary, and a
	/// fixed period matching the alignment. Any unrecognised alignment falls through to the
	/// 15-minute schedule.
	/// </summary>
	private void SetupSchedule()
	{
		switch (_syncConfiguration.ScheduledExecution)
		{
			case ExecutionAlignment.EachHour:
				var nextTime = DateTime.Now;
				// Next full hour: Date plus (Hour + 1) hours. At 14:20 this gives 15:00, so the
				// first run is due in 40 minutes.
				var dueTime = nextTime.Date.AddHours(nextTime.Hour + 1) - nextTime;
				_timer = new Timer(DoWork, null, dueTime, TimeSpan.FromMinutes(60));

				break;
			case ExecutionAlignment.EachHalfHour:
				var nextTimeEachHalfHourDue = DateTime.Now;
				var dueTimenextTimeEachHalfHourDue = RoundUpToNearest30(nextTimeEachHalfHourDue) - nextTimeEachHalfHourDue;
				_timer = new Timer(DoWork, null, dueTimenextTimeEachHalfHourDue, TimeSpan.FromMinutes(30));

				break;
			case ExecutionAlignment.EachFiveMinutes:
				var nextTimeEachFiveMinutes = DateTime.Now;
				var dueTimeEachFiveMinutes = RoundUpToNearest5(nextTimeEachFiveMinutes) - nextTimeEachFiveMinutes;
				_timer = new Timer(DoWork, null, dueTimeEachFiveMinutes, TimeSpan.FromMinutes(5));

				break;
			case ExecutionAlignment.EachQuarter:
			default:
				var next = DateTime.Now;
				var dueTimeDefault = RoundUpToNearest15(next) - next;
				_timer = new Timer(DoWork, null, dueTimeDefault, TimeSpan.FromMinutes(15));

				break;
		}
	}

	private static void TestStartTimeCalculation()
	{
		var startdate1 = DateTime.ParseExact("2009-05-08 14:00:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate1); // show results

		var startdate2 = DateTime.ParseExact("2009-05-08 15:00:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate2); // show results



		var startdate3 = DateTime.ParseExact("2009-05-08 14:04:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);

		PrintMessage(startdate3); // show results

		var startdate4 = DateTime.ParseExact("2009-05-08 14:15:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);

		PrintMessage(startdate4); // show results


		var startdate5 = DateTime.ParseExact("2009-05-08 14:17:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate5); // show results

		var startdate6 = DateTime.ParseExact("2009-05-08 14:30:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate6); // show results

		var startdate7 = DateTime.ParseExact("2009-05-08 14:35:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate7); // show results

		var startdate8 = DateTime.ParseExact("2009-05-08 14:45:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate8); // show results

		var startdate9 = DateTime.ParseExact("2009-05-08 14:53:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate9); // show results

		var startdate10 = DateTime.ParseExact("2009-05-08 14:59:00,000", "yyyy-MM-dd HH:mm:ss,fff",
			CultureInfo.InvariantCulture);


		PrintMessage(startdate10); // show results
	    }

	/// <summary>
	/// Adds the minutes left to the next multiple of 30 since midnight, fractional seconds
	/// included. At 14:17:30 the remainder is 17.5 and the result is 14:30:00. An exact boundary
	/// gives remainder 0, so 14:30 moves a full period ahead to 15:00.
	/// </summary>
	private static DateTime RoundUpToNearest30(DateTime datetime)
	{
		var halfHourMinute = datetime.TimeOfDay.TotalMinutes % 30;
		var rest = 30 - halfHourMinute;

		return datetime.AddMinutes(rest);
	}

	/// <summary>
	/// Same rounding with a 5-minute step. At 14:53 the remainder is 3 and the result is 14:55. At
	/// exactly 14:55 it becomes 15:00.
	/// </summary>
	private static DateTime RoundUpToNearest5(DateTime datetime)
	{
		var halfHourMinute = datetime.TimeOfDay.TotalMinutes % 5;
		var rest = 5 - halfHourMinute;

		return datetime.AddMinutes(rest);
	}

	/// <summary>
	/// Same rounding with a 15-minute step. At 14:17 the total is 857 minutes and 857 % 15 = 2, so
	/// 13 minutes are added, giving 14:30.
	/// </summary>
	private static DateTime RoundUpToNearest15(DateTime datetime)
	{
		var halfHourMinute = datetime.TimeOfDay.TotalMinutes % 15;
		var rest = 15 - halfHourMinute;

		return datetime.AddMinutes(rest);
	}

	private static void PrintMessage(DateTime aDate)
	{
		var nextTimeEachHour = aDate;
		var nextTimeEachQuarter = aDate;
		var nextTimeEachHalfHour = aDate;

		var dueTimeEachHour = nextTimeEachHour.Date.AddHours(nextTimeEachHour.Hour + 1) - nextTimeEachHour;
		var dueTimeEachQuarter = RoundUpToNearest15(nextTimeEachQuarter) - nextTimeEachQuarter;
		var dueTimeHalfHour = RoundUpToNearest30(nextTimeEachHalfHour) - nextTimeEachHalfHour;
	}

	/// <summary>
	/// Only arms the timer and returns at once. All synchronisation work happens later, in the
	/// timer callback.
	/// </summary>
	public Task StartAsync(CancellationToken stoppingToken)
	{
		_logger.LogInformation("Timed Hosted Service running");
		SetupSchedule();

		return Task.CompletedTask;
	}

	/// <summary>
	/// Timer callback. The outer try/catch logs anything that escapes, so no exception leaves this
	/// async void method.
	/// </summary>
	private async void DoWork(object? state)
	{
		try
		{
			//keep scim sync state in persistent store to survive host restarts

			var scimConfig = _dbContext.ScimExecutionConfig.FirstOrDefault();

			if (scimConfig != null)
			{
				_scimInitialRun = scimConfig.InitialRun;
				_scimRunFilter = scimConfig.LastUpdate;
			}
			else
			{
				// With no stored row, a new one is written with the initial-run flag and the base
				// date. _scimRunFilter keeps its current value for this run.
				_scimInitialRun = true;
				await _dbContext.ScimExecutionConfig.AddAsync(new ScimExecutionConfig
				{
					InitialRun = _scimInitialRun,
					LastUpdate = DateTime.Parse("1753-01-01 00:00:00", CultureInfo.InvariantCulture)
				}).ConfigureAwait(false);
				await _dbContext.SaveChangesAsync().ConfigureAwait(false);
			}

			// The disabled check comes after loading the state, so the config row is still created
			// even when scheduling is off.
			if (!_syncConfiguration.ScheduledExecutionEnabled)
			{
				_logger.LogInformation("Execution of scheduler is disabled");

				return;
			}

			//Test if time has been changed
			if (_syncConfiguration.Changed)
			{
				var nextTime = DateTime.Now;
				TimeSpan dueTime;
				switch (_syncConfiguration.ScheduledExecution)
				{
					case ExecutionAlignment.EachHour:
						dueTime = nextTime.Date.AddHours(nextTime.Hour + 1) - nextTime;
						_timer?.Change(dueTime, TimeSpan.FromMinutes(60));

						break;
					case ExecutionAlignment.EachHalfHour:
						dueTime = RoundUpToNearest30(nextTime) - nextTime;
						_timer?.Change(dueTime, TimeSpan.FromMinutes(30));

						break;
					case ExecutionAlignment.EachFiveMinutes:
						dueTime = RoundUpToNearest5(nextTime) - nextTime;
						_timer?.Change(dueTime, TimeSpan.FromMinutes(5));

						break;
					case ExecutionAlignment.EachQuarter:
					default:
						dueTime = RoundUpToNearest15(nextTime) - nextTime;
						_timer?.Change(dueTime, TimeSpan.FromMinutes(15));

						break;
				}

				_syncConfiguration.Changed = false;
				_logger.LogInformation("Temporary rescheduled execution of Briritor update process");
			}

			_logger.LogInformation("Start Execution of scheduler");

			var restClient = new RestClient(_syncConfiguration, _logger);

			// check connection to briritor
			if (await restClient.TryToConnect())
			{
				var alfaUsersToUpdate = new ScimUpdateUsers();
				var scimUsers = _provider.GetAllUsers();

				// Get all users from ScimProvider

				_logger.LogInformation($"Number of stored users: {scimUsers.Count}");

				var sortedUserNames = new HashSet<string>();
				try
				{
					var sortedUsers = new List<ScimUserTemp>();
					// Only users modified on or after the filter are taken, newest first. For
					// duplicate lower-cased user names, the most recently modified user is
					// therefore the one added to the set, and the rest are logged as violations.
					foreach (var u in scimUsers.Where(u => u.Metadata.LastModified >= _scimRunFilter).OrderByDescending(u => u.Metadata.LastModified))
					{
						try
						{
							var email = "";
							if (u.ElectronicMailAddresses != null)
							{
								foreach (var mail in u.ElectronicMailAddresses)
								{
									// If several work addresses exist, the last one wins. An
									// entry whose ItemType is null is skipped.
									if (mail.ItemType?.ToLowerInvariant() == "work")
									{
										email = mail.Value;
									}
								}
							}

							var aCountry = "";
							var aPostalCode = "";
							var aLocality = "";
							var aRegion = "";
							var aStreet = "";
							var aFormatted = "";
							if (u.Addresses != null)
							{
								// When several addresses are marked primary, the last one supplies
								// all address fields. Without one, every field stays empty.
								foreach (var a in u.Addresses)
								{
									if (a.Primary)
									{
										aCountry = a.Country;
										aPostalCode = a.PostalCode;
										aLocality = a.Locality;
										aRegion = a.Region;
										aStreet = a.StreetAddress;
										aFormatted = a.Formatted;
									}
								}
							}

							var pNumber = "";
							var mNumber = "";
							try
							{
								if (u.PhoneNumbers != null)
								{
									// A work number counts only if it is marked primary, while any
									// mobile entry qualifies; in both cases the last match wins. A
									// null ItemType throws here, the catch logs it, and the
									// numbers found up to that point are kept.
									foreach (var p in u.PhoneNumbers)
									{
										if (p.Primary && p.ItemType.ToLowerInvariant() == "work") pNumber = p.Value;
										if (p.ItemType.ToLowerInvariant() == "mobile") mNumber = p.Value;
									}
								}
							}
							catch (Exception e)
							{
								_logger.LogError($"PhoneNumbers select for user {u.UserName} failed : {e.Message} {e.StackTrace}");
							}

							var mTitle = "";
							if (!string.IsNullOrWhiteSpace(u.Title)) mTitle = u.Title;

							var mUserType = "";
							if (!string.IsNullOrWhiteSpace(u.UserType)) mUserType = u.UserType;

							// HashSet.Add returns false when the lower-cased name was already
							// seen, which is how duplicates are detected.
							if (sortedUserNames.Add(u.UserName.ToLowerInvariant()))
							{
								var alfaUser = new ScimUserTemp
								{
									Active = u.Active,
									DisplayName = u.DisplayName,
									FamilyName = u.Name.FamilyName,
									GivenName = u.Name.GivenName,
									UserName = u.UserName.ToLowerInvariant(),
									Identifier = u.Identifier,
									Email = email.ToLowerInvariant(),
									LastModified = u.Metadata.LastModified,
									ExternalIdentifier = u.ExternalIdentifier,
									Manager = u.EnterpriseExtension?.Manager?.Value,
									ManagerDisplayName = u.EnterpriseExtension?.Manager?.DisplayName,
									CostCenter = u.EnterpriseExtension?.CostCenter,
									Department = u.EnterpriseExtension?.Department,
									Division = u.EnterpriseExtension?.Division,
									EmployeeNumber = u.EnterpriseExtension?.EmployeeNumber,
									Organization = u.EnterpriseExtension?.Organization,
									AddressCountry = aCountry,
									AddressPostalCode = aPostalCode,
									AddressLocality = aLocality,
									AddressRegion = aRegion,
									AddressStreet = aStreet,
									AddressFormatted = aFormatted,
									PhoneNumber = pNumber,
									MobileNumber = mNumber,
									Title = mTitle,
									UserType = mUserType,
								};
								sortedUsers.Add(alfaUser);
							}
							else
							{
								_logger.LogError($"Unique constraint violation user {u.UserName} with email {email} and id {u.Identifier} failed");
							}
						}
						catch (Exception scimUserEx)
						{
							// A user that throws anywhere in mapping, for example a null Name or
							// UserName, is logged and skipped; the other users are still
							// processed.
							_logger.LogError($"alfaUser select failed : {scimUserEx.Message} {scimUserEx.StackTrace}");
						}
					}

					// Groups the temporary users by user name and keeps the one with the latest
					// LastModified from each group.
					var usersToCreate = sortedUsers
						.GroupBy(x => x.UserName)
						.Select(x => x.MaxBy(y => y.LastModified))
						.ToList();

					_logger.LogInformation("Filtered users by LastUpdate {SortedUsers}", string.Join(",", usersToCreate));

					foreach (var u in usersToCreate)
					{
						try
						{
							// Every string field goes through Truncate with its own length, from
							// 24 for the employee number up to 512 for email and manager display
							// name. LastModified is sent as LastUpdate.
							var alfaUser = new ScimUser
							{
								Active = u.Active,
								DisplayName = u.DisplayName.Truncate(64),
								FamilyName = u.FamilyName.Truncate(64),
								GivenName = u.GivenName.Truncate(64),
								UserName = u.UserName.Truncate(64),
								Identifier = u.Identifier,
								Email = u.Email.Truncate(512),
								ExternalIdentifier = u.ExternalIdentifier,
								Manager = u.Manager.Truncate(64),
								ManagerDisplayName = u.ManagerDisplayName.Truncate(512),
								CostCenter = u.CostCenter.Truncate(64),
								Department = u.Department.Truncate(64),
								Division = u.Division.Truncate(64),
								EmployeeNumber = u.EmployeeNumber.Truncate(24),
								Organization = u.Organization.Truncate(64),
								AddressCountry = u.AddressCountry.Truncate(64),
								AddressPostalCode = u.AddressPostalCode.Truncate(64),
								AddressLocality = u.AddressLocality.Truncate(64),
								AddressRegion = u.AddressRegion.Truncate(64),
								AddressStreet = u.AddressStreet.Truncate(64),
								AddressFormatted = u.AddressFormatted.Truncate(128),
								PhoneNumber = u.PhoneNumber.Truncate(64),
								MobileNumber = u.MobileNumber.Truncate(64),
								Title = u.Title.Truncate(128),
								UserType = u.UserType.Truncate(32),

								LastUpdate = u.LastModified
							};
							alfaUsersToUpdate.Users.Add(alfaUser);
						}
						catch (Exception scimUserEx)
						{
							_logger.LogError($"alfaUser 2 select failed : {scimUserEx.Message} {scimUserEx.StackTrace}");
						}
					}

					// Handle groups

					var alfaGroupsToUpdate = new ScimUpdateGroups();
					// Groups are not date-filtered. Every group from the provider is sent on every
					// run, with members reduced to their Value strings.
					var scimGroups = _provider.GetAllGroups();

					_logger.LogInformation("Number of stored groups: {GroupsCount}", scimGroups.Count);

					foreach (var group in scimGroups)
					{
						try
						{
							var alfaGroup = new ScimGroup
							{
								DisplayName = group.DisplayName,
								Meta = new Meta
								{
									Created = group.Metadata.Created
								},
								Id = group.Identifier,
								Members = new List<string>(),
							};

							foreach (var member in group.Members)
							{
								alfaGroup.Members.Add(member.Value);
							}

							// Mapping uses an exact, case-sensitive match on DisplayName, and Find
							// returns the first match. Groups with no mapping are sent disabled
							// and get no AlfaProfile.
							var mapping = _groupsMappingConfig.GroupMappings.Find(m => m.ScimGroup == group.DisplayName);
							if (mapping != null)
							{
								alfaGroup.Enabled = mapping.Enabled;
								alfaGroup.AlfaProfile = mapping.AlfaProfile;
							}
							else
							{
								alfaGroup.Enabled = false;
							}

							alfaGroupsToUpdate.Groups.Add(alfaGroup);
						}
						catch (Exception scimGroupEx)
						{
							_logger.LogError($"alfaGroup select failed : {scimGroupEx.Message} {scimGroupEx.StackTrace}");
						}
					}



					_logger.LogInformation("Update started");

					_logger.LogInformation("Updating users");

					// Each of the three update calls sits in its own try/catch, so a failure in
					// users or groups does not stop the later steps. An empty list skips its call
					// entirely.
					if (alfaUsersToUpdate.Users.Count > 0)
					{
						try
						{
							var result = await restClient.UpdateUsersAsync(alfaUsersToUpdate).ConfigureAwait(false);
							if (result)
							{
								_logger.LogInformation("users are pushed to briritor");
							}
						}
						catch (Exception updUsersEx)
						{
							_logger.LogError("Updating users failed: {ExMessage}", updUsersEx.Message);
						}
					}

					_logger.LogInformation("Updating groups");

					if (alfaGroupsToUpdate.Groups.Count > 0)
					{
						try
						{
							var result = await restClient.UpdateGroupsAsync(alfaGroupsToUpdate).ConfigureAwait(false);
							if (result)
							{
								_logger.LogInformation("groups are pushed to briritor");
							}
						}
						catch (Exception updGroupsEx)
						{
							_logger.LogError("Updating groups failed: {ExMessage}", updGroupsEx.Message);
						}
					}

					_logger.LogInformation("Updating Briritor");

					try
					{
						var upgrade = new ScimUpgrade
						{
							UserNameMigration = _userNameMigrationConfig,
							ScimMappingUser = _userMappings
						};

						// Sends the user-name migration and user-mapping settings after the user
						// and group pushes, so it runs on data the same tick has just sent.
						var result = await restClient.UpdateBriritorAsync(upgrade).ConfigureAwait(false);
						if (result)
						{
							_logger.LogInformation("Update Briritor done");
						}
					}
					catch (Exception updBriritorEx)
					{
						_logger.LogError("Updating Briritor Persons failed: {ExMessage}", updBriritorEx.Message);
					}

					// Reached after all three steps, whether or not each one reported success or
					// threw.
					var count = Interlocked.Increment(ref _executionCount);

					_logger.LogInformation("Executed at {DateTime} ,Timed Hosted Service is working. Count: {Count}", DateTime.Now.ToString(CultureInfo.InvariantCulture), count);

				}
				catch (Exception ex)
				{

					// Catches failures outside the per-item handlers, such as reading users or
					// groups from the provider. The count is not incremented in that case.
					_logger.LogError("Updating of briritor users failed: " + ex.Message);
				}
			}
			else
			{
				//no connection to briritor
				_logger.LogError("Connection to Briritor failed");
			}
		}
		catch (Exception ex)
		{
			_logger.LogError("Updating of briritor users failed: " + ex.Message);
		}
	}

	public Task StopAsync(CancellationToken stoppingToken)
	{
		_logger.LogInformation("Timed Hosted Service is stopping");

		// Stops further callbacks by setting an infinite due time. A callback already running is
		// not waited for.
		_timer?.Change(Timeout.Infinite, 0);

		return Task.CompletedTask;
	}

	public void Dispose()
	{
		_logger.LogInformation("Timed Hosted Service is disposing");
		// Releases the timer. The database scope created in the constructor is not disposed here.
		_timer?.Dispose();
	}
}
