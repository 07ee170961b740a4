/*
 * Brings a SQLite database up to its current schema and fills it with the records the application
 * needs on first start: one global configuration row, a superadmin user, and the lookup tables for
 * contract packs, currencies, transfer types, period types, customer types, frequencies and
 * tontine types. Migrations run first, and then every insert happens inside one transaction, so a
 * failure part way through leaves no partial seed. A database that already holds a configuration
 * row counts as initialized and is left untouched. The bool result tells the caller whether
 * initialization succeeded.
 */
using System;
using System.Linq;
using EnumsNET;
using Microsoft.EntityFrameworkCore;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardStandaloneDB.CustomDbContext
{
    public static class MyDbContextSeeder
    {
        /// <summary>
        /// Returns true when the database was already initialized or the seeding committed, and
        /// false when any step threw; currentDeviceId is stored on the new configuration row.
        /// </summary>
        public static bool InitDatabaseAndData(TontinardSQLiteDBContext context, String currentDeviceId)
        {

            // Migrate applies pending migrations outside the transaction below, so schema changes
            // stay in place even if seeding later fails.
            context.Database.Migrate();

            // The SaveChanges calls inside this block write through the open transaction; nothing
            // is permanent until Commit, and leaving the using block without it rolls everything
            // back.
            using (var ts = context.Database.BeginTransaction())
            {
                try
                {
                    // The configuration row marks a seeded database: if any row exists, the method
                    // commits the empty transaction and returns true without touching users or
                    // lookup tables.
                    if (context.GlobalAppConfigurations.Any())
                    {
                        ts.Commit();
                        return true;
                    }

                    // The license end is today's date one month on, at midnight; AddMonths clamps
                    // to the month end, so an install on the 31st before a 30-day month ends on
                    // the 30th. The license string ends with the current year, and auto archiving
                    // starts off.
                    if (!context.GlobalAppConfigurations.Any(u => u.GlobalAppConfigurationId > 0))
                    {
                        //Global Configuration
                        context.GlobalAppConfigurations.Add(new GlobalAppConfiguration
                        {
                            ApplicationDeviceId = currentDeviceId,
                            AchivTimeOfDay = new TimeSpan(18, 00, 00),
                            AppDatabaseAchivRootPath = "Aucun",
                            InstallationDate = DateTime.Now,
                            IsAutoArchivActiv = false,
                            LicenseEndDate = DateTime.Now.AddMonths(1).Date,
                            MaxArchivFilesAllowed = 10,
                            ApplicationLicense = "TTN-L-DEMO-" + DateTime.Now.Year
                        });

                        context.SaveChanges();
                    }

                    // The superadmin is looked up by login so that it is added only once. Its
                    // email and phone placeholders fall under the unique indexes on User, and the
                    // stored password is the MD5Hash of the initial constant, not the plain text.
                    if (!context.Users.Any(u => u.Login == TontinardModelUtils.SUPERADMIN_USER_LOGIN))
                    {
                        context.Users.Add(new User
                        {
                            Email = "superadmin",
                            Firstname = "superadmin",
                            IsActiv = true,
                            Lastname = "superadmin",
                            Login = TontinardModelUtils.SUPERADMIN_USER_LOGIN,
                            PhoneNumer = "superadmin",
                            Password = ModelUtils.MD5Hash(TontinardModelUtils.SUPERADMIN_INITIAL_DUMMY_PASSWORD)
                        });

                        context.SaveChanges();
                    }

                    //Seeding Database

                    //ContractPack
                    if (!context.ContractPacks.Any())
                    {
                        // Each lookup table is filled only when it is empty, with one SaveChanges
                        // per row, so rows are inserted in the enumeration order of the mapping;
                        // every pack gets the same fixed limits and starts active.
                        foreach (var item in TontinardModelUtils.ContractPackCodeMapp)
                        {
                            context.ContractPacks.Add(new ContractPack
                            {
                                IsActiv = true,
                                MaxSizeOfData = 200,
                                MaxUserSize = 100,
                                Code = item.Key, // key contains code
                                PackName = item.Value // value is name
                            });

                            // Save the changes to the database
                            context.SaveChanges();
                        }
                    }
                    
                    //Currency
                    if (!context.Currencies.Any())
                    {
                        // Each key becomes a currency code and its value the description.
                        foreach (var item in TontinardModelUtils.CurrencyMapp)
                        {
                            context.Currencies.Add(new Currency
                            {
                                Code = item.Key,
                                Description = item.Value,
                            });

                            // Save the changes to the database
                            context.SaveChanges();
                        }
                    }

                    //TransferType
                    if (!context.TransferTypes.Any())
                    {
                        // Transfer and period types take their ids from the enum values and their
                        // descriptions from each member's Description attribute through EnumsNET,
                        // so these rows match the enums exactly.
                        context.TransferTypes.Add(new TransferType
                        {
                            TransferTypeId = TransferTyp.I,
                            Description = TransferTyp.I.AsString(EnumFormat.Description)
                        });
                        context.SaveChanges();

                        context.TransferTypes.Add(new TransferType
                        {
                            TransferTypeId = TransferTyp.O,
                            Description = TransferTyp.O.AsString(EnumFormat.Description)
                        });
                        context.SaveChanges();
                    }

                    //PeriodType
                    if (!context.PeriodTypes.Any())
                    {
                        context.PeriodTypes.Add(new PeriodType
                        {
                            PeriodTypeId = PeriodTyp.DAY,
                            Description = PeriodTyp.DAY.AsString(EnumFormat.Description)
                        });
                        context.SaveChanges();

                        context.PeriodTypes.Add(new PeriodType
                        {
                            PeriodTypeId = PeriodTyp.WEEK,
                            Description = PeriodTyp.WEEK.AsString(EnumFormat.Description)
                        });
                        context.SaveChanges();

                        context.PeriodTypes.Add(new PeriodType
                        {
                            PeriodTypeId = PeriodTyp.MONTH,
                            Description = PeriodTyp.MONTH.AsString(EnumFormat.Description)
                        });
                        context.SaveChanges();

                        context.PeriodTypes.Add(new PeriodType
                        {
                            PeriodTypeId = PeriodTyp.YEAR,
                            Description = PeriodTyp.YEAR.AsString(EnumFormat.Description)
                        });
                        context.SaveChanges();
                    }

                    //CustomerTyp
                    if (!context.CustomerTyps.Any())
                    {
                        foreach (var item in TontinardModelUtils.CustomerTypMapp)
                        {
                            // Each map value is itself a pair: its key fills both Name and
                            // Description, and its value sets IsActiv.
                            context.CustomerTyps.Add(new CustomerTyp
                            {
                                Code = item.Key,
                                Name = item.Value.Key,
                                Description = item.Value.Key,
                                IsActiv = item.Value.Value
                            });

                            // Save the changes to the database
                            context.SaveChanges();
                        }
                    }

                    //Frequency
                    if (!context.Frequencies.Any())
                    {
                        foreach (var item in TontinardModelUtils.FrequencyMapp)
                        {
                            context.Frequencies.Add(new Frequency
                            {
                                FrequencyCode = item.Key,
                                FrequencyName = item.Value,
                            });

                            // Save the changes to the database
                            context.SaveChanges();
                        }
                    }

                    //TontineType
                    if (!context.TontineTypes.Any())
                    {
                        foreach (var item in TontinardModelUtils.TontineTypeMapp)
                        {
                            var tontineType = new TontineType
                            {
                                TontineTypeCode = item.Key,
                                Description = item.Value
                            };

                            // Adding Entity to set
                            context.TontineTypes.Add(tontineType);
                            // Save the changes to the database
                            context.SaveChanges();
                        }
                    }

                    // Reached only when every step above succeeded; it makes all rows written
                    // since BeginTransaction permanent at once.
                    ts.Commit();
                    return true;

                }
                catch (Exception ex)
                {
                    // Handle exceptions or errors
                    Console.WriteLine("Error: {0}", ex);
                }
            }
            // Reached only after an exception was caught and written to the console; the
            // uncommitted transaction was rolled back when the using block ended.
            return false;
        }
    }
}
