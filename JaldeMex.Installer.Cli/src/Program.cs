/*
 * Runs one command-line installer session. Main takes a named mutex so that a second concurrent
 * start stops, requires administrator rights, starts the log, forces English culture, registers
 * services and resolves the command handler, console and environment services into static fields.
 * CheckIntegrity then reports untrusted digital signatures in the installation and may end the
 * process before any command runs. Run parses the arguments into one of a fixed list of option
 * types, and ExecuteCommand dispatches on the type name to a small method. Most of these methods
 * forward to the command handler, while listing methods build a table in the shared _consoleTable
 * field and print it.
 */
using JaldeMex.Installer.Cli.Options;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Utilities.CommandLineParser.Options;

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Security.Principal;
using JaldeMex.Installer.Cli.Properties;
using System.Net.NetworkInformation;
using JaldeMex.Installer.Cli.Events;
using JaldeMex.Installer.Utilities.DigitalSignature;
using JaldeMex.Installer.Engine.Facade;

namespace JaldeMex.Installer.Cli
{
    using Environment = System.Environment;
    /// <summary>
    /// Services live in static fields so that static Main and CheckIntegrity share them with the
    /// instance command methods; the instance itself only holds the table being built.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Command handler that most commands forward to. Main resolves it from the Ioc container
        /// only while it is still null, so a value assigned before Main runs is kept. It is
        /// disposed after Run returns.
        /// </summary>
        internal static ICommandHandler _base;
        /// <summary>
        /// Console writer used for handler error messages and the signature banner; like the other
        /// static services, it is resolved only when still null.
        /// </summary>
        internal static IConsoleManager _consoleManager;
        /// <summary>
        /// Used for exits after startup. Until Main resolves it, it is null, and the early exit
        /// paths fall back to Environment.Exit.
        /// </summary>
        internal static IEnvironmentManager _environmentManager;
        /// <summary>
        /// Name of the mutex that keeps a second instance from proceeding; any process opening a
        /// mutex with this name competes for it.
        /// </summary>
        private const string UniqueId = "Machine_Expert_Installer_FDB75AD6-089B-4BE3-B338-0175C3FD681C";
        /// <summary>
        /// Table being built by a listing method. Every AddConsoleTableHeaders call replaces it, so
        /// headers must be set before rows are added or the table is written, and each method
        /// prints its own table before the next one starts.
        /// </summary>
        private ConsoleTable _consoleTable;

        public static void Main(string[] args)
        {
            Console.Title = "Command Line Installation - DaldeVan";
            // The shared signature verifier is registered before the mutex check so that
            // CheckIntegrity can use it; it is disposed only at the end of CheckIntegrity.
            SetDigitalSigniture();
            using (var _ = new Mutex(false, UniqueId))
            {
                // A zero timeout makes WaitOne return false at once when another process holds the
                // mutex, which leads to the already-running branch below.
                if (_.WaitOne(0, false))
                {
                    // The role check runs before the log file or services exist, so a start
                    // without administrator rights only prints a message and exits.
                    if (!IsAdmin())
                    {
                        Console.WriteLine(Resources.StartCliWithAdminRights);
                        // The field is null here unless it was assigned before Main, because
                        // services are resolved further down. Environment.Exit does not return, so
                        // the manager's Exit is reached only when a manager was preset.
                        if (_environmentManager == null)
                        {
                            Environment.Exit(-1);
                        }
                        _environmentManager.Exit(-1);
                    }

                    // The log file is created before the first Info call so that the startup
                    // entries have somewhere to go.
                    UpdateLog.CreateLogFile();
                    UpdateLog.Info(Resources.ApplicationStarted);
                    // The UI culture of this thread and the default culture for threads are both
                    // built from the English culture identifier, so resource texts and formatting
                    // do not follow the machine's locale.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)CultureList.English);
                    CultureInfo.DefaultThreadCurrentCulture = new CultureInfo((int)CultureList.English);
                    
                    // Registration must come before the GetService calls below, which would
                    // otherwise find nothing to resolve.
                    Container.RegisterServices();

                    // The raw arguments are logged joined by single spaces, before any parsing, so
                    // rejected input is also recorded.
                    UpdateLog.Info("Command Line input: " + string.Join(" ", args));
                    if (_base == null)
                    {
                        _base = Ioc.Default.GetService<ICommandHandler>();
                    }
                    if (_consoleManager == null)
                    {
                        _consoleManager = Ioc.Default.GetService<IConsoleManager>();
                    }
                    if (_environmentManager == null)
                    {
                        _environmentManager = Ioc.Default.GetService<IEnvironmentManager>();
                    }
                    Program program = new Program();
                    // This must run after the three services are resolved, because it exports
                    // through _base, writes through _consoleManager and may exit through
                    // _environmentManager.
                    CheckIntegrity(args);

                    program.Run(args);
                    // The handler is disposed only after the command has finished inside Run.
                    _base.Dispose();
                }
                else
                {
                    // A second instance prints this message and exits with -1 without logging or
                    // resolving services, unless a manager was preset.
                    Console.WriteLine(Resources.ApplicationIsAlreadyRunning);
                    if (_environmentManager == null)
                    {
                        Environment.Exit(-1);
                    }
                    _environmentManager.Exit(-1);
                }
            }
        }

        /// <summary>
        /// Parses the arguments against the listed option types and executes the match. A null
        /// result means no listed command matched, and the first argument is echoed as unsupported.
        /// Any exception from parsing or from the command, including the ArgumentException from
        /// ExecuteCommand, is printed by its message and ends with exit code -1.
        /// </summary>
        private void Run(IReadOnlyList<string> args)
        {
            try
            {
                // Adding a command needs its option type in this list and a matching case in
                // ExecuteCommand.
                var cmd = Utilities.CommandLineParser.Parser.ParseArguments(args, typeof(MeiVersion),
                                typeof(InstalledProducts),
                                typeof(AvailableProducts),
                                typeof(AvailableVersions),
                                typeof(ProductComponentsStatus),
                                typeof(OfflineMediumCreator),
                                typeof(LocalOfferCode),
                                typeof(ImportLocalOfferCode),
                                typeof(RemoveLocalOfferCode),
                                typeof(AvailableLocalOfferCodes),
                                typeof(AvailableSets),
                                typeof(AvailableComponents),
                                typeof(ImportJson),
                                typeof(ImportCDSPackage),
                                typeof(RemoveCDSPackage),
                                typeof(AvailableCDSPackages),
                                typeof(InstallCDSPackage),
                                typeof(UnInstallCDSPackage),
                                typeof(ImportAndInstallCDSPackage),
                                typeof(InstallAddOn),
                                typeof(InstallLatestAddOns),
                                typeof(InstallAddOns),
                                typeof(AvailableAddOns),
                                typeof(UnInstallLatestAddOns),
                                typeof(InstallProduct),
                                typeof(UnInstallProduct),
                                typeof(InstallSets),
                                typeof(UnInstallSets),
                                typeof(InstallLatestComponents),
                                typeof(InstallComponents),
                                typeof(UnInstallLatestComponents),
                                typeof(UnInstallComponents),
                                typeof(UpdateProduct),
                                typeof(UnInstallAddOns),
                                typeof(InstallAdditionalLanguages),
                                typeof(UnInstallLanguages),
                                typeof(RepairProduct),
                                typeof(ContinuePendingActions),
                                typeof(CollectLogFiles));

                if (cmd != null)
                {
                    ExecuteCommand(cmd);
                }
                else
                {
                    Console.WriteLine("Not supported command: " + args[0]);
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error during execution. Error message: " + ex.Message);
                _environmentManager.Exit(-1);
            }
        }

        private void ExecuteCommand(object command)
        {
            // Dispatch uses the simple runtime type name, not the namespace-qualified one. Each
            // case casts back to that type and calls the matching private method.
            switch (command.GetType().Name)
            {
                case "MeiVersion":
                    GetMeiVersion((MeiVersion)command);
                    break;
                case "InstalledProducts":
                    GetInstalledProducts((InstalledProducts)command);
                    break;
                case "AvailableProducts":
                    GetAvailableProducts((AvailableProducts)command);
                    break;
                case "AvailableVersions":
                    GetAvailableVersions((AvailableVersions)command);
                    break;
                case "ProductComponentsStatus":
                    GetProductComponentStatus((ProductComponentsStatus)command);
                    break;
                case "OfflineMediumCreator":
                    CreateOfflineMedium((OfflineMediumCreator)command);
                    break;
                case "LocalOfferCode":
                    ActivateLocalOfferCode((LocalOfferCode)command);
                    break;
                case "ImportLocalOfferCode":
                    ImportLocalOfferCode((ImportLocalOfferCode)command);
                    break;
                case "RemoveLocalOfferCode":
                    RemoveLocalOfferCode((RemoveLocalOfferCode)command);
                    break;
                case "AvailableLocalOfferCodes":
                    AvailableLocalOfferCodes((AvailableLocalOfferCodes)command);
                    break;
                case "AvailableSets":
                    GetAvailableSets((AvailableSets)command);
                    break;
                case "AvailableComponents":
                    GetAvailableComponents((AvailableComponents)command);
                    break;
                case "ImportJson":
                    ImportComponentsFromJson((ImportJson)command);
                    break;
                case "ImportCDSPackage":
                    ImportCdsPackage((ImportCDSPackage)command);
                    break;
                case "RemoveCDSPackage":
                    RemoveCdsPackage((RemoveCDSPackage)command);
                    break;
                case "AvailableCDSPackages":
                    GetAvailableCdsPackages((AvailableCDSPackages)command);
                    break;
                case "InstallCDSPackage":
                    InstallCdsPackage((InstallCDSPackage)command);
                    break;
                case "UnInstallCDSPackage":
                    UnInstallCdsPackage((UnInstallCDSPackage)command);
                    break;
                case "ImportAndInstallCDSPackage":
                    ImportAndInstallCdsPackage((ImportAndInstallCDSPackage)command);
                    break;
                case "InstallAddOn":
                    InstallAddOn((InstallAddOn)command);
                    break;
                // Each Latest variant passes SortTypeDto.Name, and each explicit variant passes
                // SortTypeDto.Label. The same pairing holds for installing and uninstalling both
                // add-ons and components.
                case "InstallLatestAddOns":
                    InstallAddOns((InstallLatestAddOns)command);
                    break;
                case "InstallAddOns":
                    InstallAddOnByLabel((InstallAddOns)command);
                    break;
                case "AvailableAddOns":
                    GetAvailableAddOns((AvailableAddOns)command);
                    break;
                case "UnInstallLatestAddOns":
                    UnInstallLatestAddOns((UnInstallLatestAddOns)command);
                    break;
                case "InstallProduct":
                    InstallFullProduct((InstallProduct)command);
                    break;
                case "UnInstallProduct":
                    UnInstallFullProduct((UnInstallProduct)command);
                    break;
                case "InstallSets":
                    InstallSets((InstallSets)command);
                    break;
                case "UnInstallSets":
                    UnInstallSets((UnInstallSets)command);
                    break;
                case "InstallLatestComponents":
                    InstallLatestComponents((InstallLatestComponents)command);
                    break;
                case "InstallComponents":
                    // InstallComponents goes to InstalledComponents, which calls the handler's
                    // InstallLatestComponents with SortTypeDto.Label.
                    InstalledComponents((InstallComponents)command);
                    break;
                case "UnInstallLatestComponents":
                    UnInstallLatestComponents((UnInstallLatestComponents)command);
                    break;
                case "UnInstallComponents":
                    UnInstallComponents((UnInstallComponents)command);
                    break;
                case "UpdateProduct":
                    UpdateProduct((UpdateProduct)command);
                    break;
                case "UnInstallAddOns":
                    UnInstallAddOns((UnInstallAddOns)command);
                    break;
                case "InstallAdditionalLanguages":
                    InstallAdditionalLanguages((InstallAdditionalLanguages)command);
                    break;
                case "UnInstallLanguages":
                    UnInstallLanguages((UnInstallLanguages)command);
                    break;
                case "CollectLogFiles":
                    CollectLogFiles((CollectLogFiles)command);
                    break;
                case "RepairProduct":
                    RepairProduct((RepairProduct)command);
                    break;
                case "ContinuePendingActions":
                    RetryPendingActions((ContinuePendingActions)command);
                    break;
                case "Helper":
                    DisplayHelpInformation((Helper)command);
                    break;
                case "VersionInfo":
                    DisplayVersionInformation((VersionInfo)command);
                    break;
                default:
                    // Run catches this and exits with -1 after printing its message.
                    throw new ArgumentException("Not supported command");
            }
        }

        /// <summary>
        /// Prints the title and subtitle, then a two-column table that pairs Options[i] with
        /// OptionDescriptions[i] by index. OptionDescriptions therefore needs at least as many
        /// entries as Options.
        /// </summary>
        private void DisplayHelpInformation(Helper command)
        {
            Console.WriteLine(command.Title + Environment.NewLine);
            Console.WriteLine(command.SubTitle + Environment.NewLine);
            AddConsoleTableHeaders(new []
            {
                "Command/Option",
                "Description"
            });

            try
            {
                for (int i = 0; i < command.Options.Count(); i++)
                {
                    AddValuesToConsoleRow(new object[]
                    {
                        command.Options[i],
                        command.OptionDescriptions[i]
                    });
                }
            }
            catch (BaseException ex)
            {
                _consoleManager.WriteLine(ex.Message);
            }
            WriteToConsole();
        }

        /// <summary>
        /// Prints the file description and product version read from the file of the running
        /// assembly. Any failure prints the error and exits with -1.
        /// </summary>
        private void DisplayVersionInformation(VersionInfo command)
        {
            Console.WriteLine(command.Title + Environment.NewLine);
            Console.WriteLine(command.SubTitle + Environment.NewLine);

            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

                Console.WriteLine(fvi.FileDescription + " " + fvi.ProductVersion);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error during execution. Error message: " + ex.Message);

                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Lists set names from the handler. A null result leaves a table with headers only, and a
        /// BaseException is printed before the empty or partial table.
        /// </summary>
        private void GetAvailableSets(AvailableSets obj)
        {
            Console.WriteLine(Environment.NewLine + Resources.AvailbleSets + Environment.NewLine);

            AddConsoleTableHeaders(new []
            {
                "Set Name"
            });

            try
            {
                var setsList = _base.GetAvailableSets(obj);

                if (setsList != null)
                {
                    foreach (var item in setsList)
                    {
                        AddValuesToConsoleRow(new object[]
                        {
                            item.Name
                        });
                    }
                }
            }
            catch (BaseException ex)
            {
                _consoleManager.WriteLine(ex.Message);
            }

            WriteToConsole();
        }

        /// <summary>
        /// Lists components in four columns and handles a null result and BaseException the same
        /// way as GetAvailableSets.
        /// </summary>
        private void GetAvailableComponents(AvailableComponents obj)
        {
            Console.WriteLine(Resources.AvailableComponents + Environment.NewLine);

            AddConsoleTableHeaders(new []
            {
                "Component Name",
                "Component Version",
                "Component Build",
                "Component Label"
            });

            try
            {
                var components = _base.GetAvailableComponents(obj);

                if (components != null)
                {
                    foreach (var item in components)
                    {
                        AddValuesToConsoleRow(new object[]
                        {
                            item.Name,
                            item.Version,
                            item.Build,
                            item.Label
                        });
                    }
                }
            }
            catch (BaseException ex)
            {
                _consoleManager.WriteLine(ex.Message);
            }

            WriteToConsole();
        }

        /// <summary>
        /// The offer-code commands forward the parsed options unchanged; any output comes from the
        /// handler.
        /// </summary>
        private void ActivateLocalOfferCode(LocalOfferCode obj)
        {
            _base.ActivateLocalOfferCode(obj);
        }
        private void ImportLocalOfferCode(ImportLocalOfferCode obj)
        {
            _base.ImportLocalOfferCode(obj);
        }
        private void RemoveLocalOfferCode(RemoveLocalOfferCode obj)
        {
            _base.RemoveLocalOfferCode(obj);
        }

        /// <summary>
        /// Rows are numbered from 1 in enumeration order, so three codes show as 1, 2 and 3. The
        /// parsed options are not passed to the handler.
        /// </summary>
        private void AvailableLocalOfferCodes(AvailableLocalOfferCodes obj)
        {
            Console.WriteLine(Environment.NewLine + Resources.AvailableLocalOfferCodes + Environment.NewLine);

            AddConsoleTableHeaders(new[]
            {
                "Number",
                "Local Offer Code"
            });

            try
            {
                var localOfferCodes = _base.GetLocalOfferCodes();

                if (localOfferCodes != null)
                {
                    int counter = 1;
                    foreach (var item in localOfferCodes)
                    {
                        AddValuesToConsoleRow(new object[]
                        {
                            (counter),
                            item
                        });
                        counter++;
                    }
                }
            }
            catch (BaseException ex)
            {
                _consoleManager.WriteLine(ex.Message);
            }

            WriteToConsole();
        }

        private void UnInstallLatestAddOns(UnInstallLatestAddOns obj)
        {
            // The handler's UnInstallAddOns receives SortTypeDto.Name here and SortTypeDto.Label
            // in UnInstallAddOns below.
            _base.UnInstallAddOns(obj, SortTypeDto.Name);
        }

        /// <summary>
        /// The source from the options is verified and set before the header prints. There is no
        /// null check or local catch, so a failure from either call reaches Run's catch and none of
        /// this table is printed.
        /// </summary>
        private void GetAvailableAddOns(AvailableAddOns obj)
        {
            _base.VerifyAndSetSelectedSource(obj.Source);
            Console.WriteLine(Environment.NewLine + Resources.AvailableAddOns + Environment.NewLine);

            AddConsoleTableHeaders(new []
            {
                "AddOn",
                "Version",
                "Build",
                "Label"
            });

            var addOns = _base.GetAvailableAddOns(obj);

            if (addOns.Count > 0)
            {
                foreach(var item in addOns)
                {
                    AddValuesToConsoleRow(new object[]
                    {
                        item.Name,
                        item.Version,
                        item.Build,
                        item.Label
                    });
                }
            }

            WriteToConsole();
        }

        private void InstallAddOnByLabel(InstallAddOns obj)
        {
            _base.InstallAddOns(obj, SortTypeDto.Label);
        }

        private void InstallAddOns(InstallLatestAddOns obj)
        {
            _base.InstallAddOns(obj, SortTypeDto.Name);
        }

        private void InstallAddOn(InstallAddOn obj)
        {
            _base.InstallAddOn(obj);
        }

        private void UpdateProduct(UpdateProduct obj)
        {
            _base.UpdateProduct(obj);
        }

        private void RepairProduct(RepairProduct obj)
        {
            _base.RepairProduct(obj);
        }

        /// <summary>
        /// The handler's boolean result only selects the message printed; this method never exits.
        /// </summary>
        private void RetryPendingActions(ContinuePendingActions obj)
        {
            var retryResult = _base.RetryPendingActions(false);
            if (retryResult)
            {
                _consoleManager.WriteLine("Finished pending actions");
            }
            else
            {
                _consoleManager.WriteLine("Failed to execute pending actions");
            }
        }

        private void UnInstallComponents(UnInstallComponents obj)
        {
            _base.UnInstallComponents(obj, SortTypeDto.Label);
        }

        private void UnInstallLatestComponents(UnInstallLatestComponents obj)
        {
            _base.UnInstallComponents(obj, SortTypeDto.Name);
        }

        private void InstalledComponents(InstallComponents obj)
        {
            _base.InstallLatestComponents(obj, SortTypeDto.Label);
        }

        private void InstallLatestComponents(InstallLatestComponents obj)
        {
            _base.InstallLatestComponents(obj, SortTypeDto.Name);
        }

        private void UnInstallSets(UnInstallSets obj)
        {
            _base.UnInstallSets(obj);
        }

        private void InstallSets(InstallSets obj)
        {
            _base.InstallSets(obj);
        }

        private void UnInstallFullProduct(UnInstallProduct obj)
        {
            _base.UnInstallFullProduct(obj);
        }

        private void InstallFullProduct(InstallProduct obj)
        {
            _base.InstallFullProduct(obj);
        }

        private void CreateOfflineMedium(OfflineMediumCreator obj)
        {
            _base.CreateOfflineMedium(obj);
        }

        private void UnInstallAddOns(UnInstallAddOns obj)
        {
            _base.UnInstallAddOns(obj, SortTypeDto.Label);
        }

        private void InstallAdditionalLanguages(InstallAdditionalLanguages obj)
        {
            _base.InstallAdditionalLanguages(obj);
        }

        private void UnInstallLanguages(UnInstallLanguages obj)
        {
            _base.UnInstallLanguages(obj);
        }

        /// <summary>
        /// For each installed product, this prints a product line, the components table and the
        /// sets table, then exports that product's components to JSON with the parsed options. The
        /// export for a product happens only after both of its tables are printed. With no
        /// installed products, it prints a not-found message instead.
        /// </summary>
        private void GetProductComponentStatus(ProductComponentsStatus obj)
        {
            var installedProducts = _base.GetInstalledVersions();

            if (installedProducts.Count > 0)
            {
                foreach (var installedProduct in installedProducts)
                {
                    Console.WriteLine(Resources.Product + installedProduct.DisplayName + " " + installedProduct.Version + " " + installedProduct.Build);

                    DisplayComponentsList(installedProduct);
                    DisplaySetsList(installedProduct);
                    _base.ExportComponentsToJson(installedProduct.Id, installedProduct.Version, installedProduct.Build, obj);
                }
            }
            else
            {
                _consoleManager.WriteLine(Resources.NotFoundInstalledProducts);
            }
        }

        private void DisplayComponentsList(VersionInfoDto installedProduct)
        {
            // A component is shown when it has no local offer id or its offer code is unlocked.
            // For example, one with a non-empty LocalOfferId and IsLocalOfferCodeUnlocked false is
            // hidden.
            var filteredComponents = installedProduct.Components.Where(x => string.IsNullOrEmpty(x.LocalOfferId) || x.IsLocalOfferCodeUnlocked);

            AddConsoleTableHeaders(new []
            {
                "Component Name",
                "Component Version",
                "Component Build",
                "Component Label",
                "Type",
                "InstallationStatus"
            });

            foreach (var item in filteredComponents)
            {
                AddValuesToConsoleRow(new object[]
                {
                    item.Name,
                    item.Version,
                    item.Build,
                    item.Label,
                    (item.IsExternalComponent ? "External Component" : (item.IsAddOn ? "AddOn/Patch" : "Product")),
                    item.IsInstalled
                });
            }

            WriteToConsole();
        }

        /// <summary>
        /// Lists the sets of one installed product with their status, using the handler's
        /// GetAvailableSets overload that takes the product. Unlike the command listing, it has no
        /// null check or BaseException catch.
        /// </summary>
        private void DisplaySetsList(VersionInfoDto installedProduct)
        {
            Console.WriteLine(Environment.NewLine + Resources.ProductSetsStatus);
            AddConsoleTableHeaders(new []
            {
                "SetName",
                "InstallationStatus"
            });

            var sets = _base.GetAvailableSets(installedProduct);

            foreach (var item in sets)
            {
                AddValuesToConsoleRow(new object[]
                {
                    item.Name,
                    item.InstallationStatus
                });
            }

            WriteToConsole();
        }

        /// <summary>
        /// The source is verified and set before versions are fetched. Both calls happen before
        /// anything is printed, so a failure in either leaves no partial output from this method.
        /// </summary>
        private void GetAvailableVersions(AvailableVersions obj)
        {
            _base.VerifyAndSetSelectedSource(obj.Source);

            IReadOnlyCollection<VersionInfoDto> availableVersions = _base.GetVersions(obj);

            Console.WriteLine(Environment.NewLine + Resources.AvailbleVersions + Environment.NewLine);

            AddConsoleTableHeaders(new []
            {
                "Product Name",
                "Product Version",
                "Product Build"
            });

            // A null or empty result still prints the header-only table.
            if (availableVersions != null && availableVersions.Count > 0)
            {
                foreach (var item in availableVersions)
                {
                    AddValuesToConsoleRow(new object[]
                    {
                        item.DisplayName,
                        item.Version,
                        item.Build
                    });
                }
            }
            
            WriteToConsole();
        }

        /// <summary>
        /// Lists product names and ids after verifying the source; a null or empty result prints
        /// headers only.
        /// </summary>
        private void GetAvailableProducts(AvailableProducts obj)
        {
            _base.VerifyAndSetSelectedSource(obj.Source);
            Console.WriteLine(Environment.NewLine + Resources.AvailableProducts + Environment.NewLine);

            AddConsoleTableHeaders(new []
            {
                "ProductName",
                "ProductId"
            });

            var availableProducts = _base.GetProducts(obj);

            if (availableProducts != null && availableProducts.Count > 0)
            {
                foreach (var item in availableProducts)
                {
                    AddValuesToConsoleRow(new object[]
                    {
                        item.DisplayName,
                        item.Id
                    });
                }
            }

            WriteToConsole();
        }

        /// <summary>
        /// Requires a prior AddConsoleTableHeaders call, because _consoleTable is only created
        /// there.
        /// </summary>
        private void WriteToConsole()
        {
            _consoleTable.Write();
        }

        private void AddConsoleTableHeaders(string[] headers)
        {
            _consoleTable = new ConsoleTable(headers);
        }

        private void AddValuesToConsoleRow(object[] values)
        {
            _consoleTable.AddRow(values);
        }

        /// <summary>
        /// Lists every installed product. Unlike GetProductComponentStatus, an empty result prints
        /// a header-only table instead of a not-found message.
        /// </summary>
        private void GetInstalledProducts(InstalledProducts obj)
        {
            var installedProducts = _base.GetInstalledVersions();

            Console.WriteLine(Environment.NewLine + Resources.InstalledProducts + Environment.NewLine);

            AddConsoleTableHeaders(new []
            {
                "Product Name",
                "Product Id",
                "Product Version",
                "Product Build"
            });

            foreach (var item in installedProducts)
            {
                AddValuesToConsoleRow(new object[]
                {
                    item.DisplayName,
                    item.Id,
                    item.Version,
                    item.Build
                });
            }
            WriteToConsole();
        }

        /// <summary>
        /// The version comes from the static Facade instead of the handler. Both a null and an
        /// empty string count as not found.
        /// </summary>
        private void GetMeiVersion(MeiVersion obj)
        {
            string meiVersion = Facade.GetMeiVersion();

            if (string.IsNullOrEmpty(meiVersion))
            {
                Console.WriteLine(Resources.NotFoundMachineExpertInstaller);
            }
            else
            {
                Console.WriteLine(Resources.MEIVersionNumber + meiVersion);
            }
        }

        private void ImportCdsPackage(ImportCDSPackage obj)
        {
            _base.ImportCdsPackage(obj);
        }

        private void RemoveCdsPackage(RemoveCDSPackage obj)
        {
            _base.RemoveCdsPackage(obj);
        }

        /// <summary>
        /// Lists CDS packages with name, version and label columns. The result is used without a
        /// null check, and there is no local catch.
        /// </summary>
        private void GetAvailableCdsPackages(AvailableCDSPackages obj)
        {
            Console.WriteLine(Environment.NewLine + Resources.AvailableCDSPackages + Environment.NewLine);

            AddConsoleTableHeaders(new []
            {
                "CDSPackage",
                "Version",
                "Label"
            });

            List <JaldeMex.Installer.Engine.Facade.ComponentInfoDto> availablePackages = _base.GetAvailableCdsPackages(obj);

            if (availablePackages.Count > 0)
            {
                foreach (var item in availablePackages)
                {
                    AddValuesToConsoleRow(new object[]
                    {
                        item.Name,
                        item.Version,
                        item.Label
                    });
                }
            }
            WriteToConsole();
        }

        private void InstallCdsPackage(InstallCDSPackage obj)
        {
            _base.InstallCdsPackage(obj);
        }

        private void UnInstallCdsPackage(UnInstallCDSPackage obj)
        {
            _base.UnInstallCdsPackage(obj);
        }

        private void ImportAndInstallCdsPackage(ImportAndInstallCDSPackage obj)
        {
            _base.ImportAndInstallCdsPackage(obj);
        }

        private void CollectLogFiles(CollectLogFiles obj)
        {
            _base.CollectLogFiles(obj);
        }

        private void ImportComponentsFromJson(ImportJson obj)
        {
            _base.ImportComponentsFromJson(obj);
        }
        /// <summary>
        /// Checks the current Windows identity for the built-in Administrators role. Under User
        /// Account Control, this is true only when the process runs elevated.
        /// </summary>
        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Checks the installation's digital signatures. When untrusted signatures exist and the
        /// parser says no pop-up applies, it writes an XML report to the Desktop, prints a framed
        /// banner, and exits with -1 unless an argument contains the ignore-notification flag text.
        /// </summary>
        internal static void CheckIntegrity(string[] args)
        {
            //Below part of code is based on the command line content
            var informationAboutStatusVisibility = args.Where(x => x.Contains("--ignoreDigitalSignatureCheckNotification")).FirstOrDefault();
            // informationAboutStatusVisibility holds the first argument containing the flag text,
            // or null if there is none. It is passed with all arguments to the parser, whose
            // result decides showPopUpWindow.
            bool showPopUpWindow = Utilities.CommandLineParser.Parser.GetIntegrityChectNotificationVisibility(args, informationAboutStatusVisibility);
            var unverfiedStatusInformation = Singletons.DigitalSignatureVerification.GetInformationAboutUnverifiedFiles();
            // The banner appears only when showPopUpWindow is false and at least one file is
            // unverified. Otherwise the method goes straight to disposing the verifier.
            if (showPopUpWindow == false && (unverfiedStatusInformation.unverfiedFiles > 0))
            {
                var firstPartOfMesageForCmd = "   " + "Untrusted Digital Signatures in your installation detected." + "   ";
                var secondPartOfMesageForCmd = "   " + String.Format("{0} of {1} digital signatures are not trusted.", unverfiedStatusInformation.unverfiedFiles, unverfiedStatusInformation.numberOfFiles);
                var dirPath = @Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The report always goes to DigitalSignatureLogFile.xml on the current user's
                // Desktop, so a later run writes to the same path.
                var path = @Path.Combine(dirPath, @"DigitalSignatureLogFile.xml");
                var thirdPartOfMesageForCmd = "   " + String.Format("Check log file: {0}  ", path);
                // The report is exported before the banner is printed, so the path shown in the
                // banner refers to a file that has already been written.
                _base.ExportLogFileForDigitalSignature(path, unverfiedStatusInformation.digitalSignatureService.GetReadableInformation());
                // The frame width is the longer of the first and third message lines; the second
                // is not measured. The first line is 3 + 59 + 3 = 65 characters, and the third is
                // 21 plus the path length. A 50-character path gives 71 equals signs, and a
                // 40-character path gives 61, so the frame uses 65.
                var horizontalLine = new string('=', (firstPartOfMesageForCmd.Length > thirdPartOfMesageForCmd.Length) ? firstPartOfMesageForCmd.Length : thirdPartOfMesageForCmd.Length);
                _consoleManager.WriteLine(horizontalLine + Environment.NewLine +
                                            firstPartOfMesageForCmd + Environment.NewLine +
                                            secondPartOfMesageForCmd + Environment.NewLine + Environment.NewLine +
                                            thirdPartOfMesageForCmd + Environment.NewLine +
                                            horizontalLine);
                // Having the flag text in any argument lets the run continue after the banner;
                // without it, the process exits with -1.
                if (string.IsNullOrEmpty(informationAboutStatusVisibility))
                {
                    _environmentManager.Exit(-1);
                }
            }
            // Reached whenever no exit happened above. After this call the shared verifier is
            // disposed, so nothing later in the run can use it.
            DisposeDigitalSigniture();
        }

        /// <summary>
        /// Builds the verifier from the shared public key and logger, sets its application name and
        /// log path, and stores it in Singletons for CheckIntegrity to read.
        /// </summary>
        internal static void SetDigitalSigniture()
        {
            var dsWpfVerificator = new DigitalSignatureVerificationWpf(Singletons.PUBLIC_KEY_XML, Singletons.Logger);
            dsWpfVerificator.ApplicationName = "Installer";
            dsWpfVerificator.LoggerPath = DigitalSignaturesLoggerWrapper.GetLogFilePath();
            Singletons.DigitalSignatureVerification = dsWpfVerificator;
        }

        /// <summary>
        /// Disposes whatever verifier is stored in Singletons, which CheckIntegrity relies on
        /// SetDigitalSigniture having set.
        /// </summary>
        internal static void DisposeDigitalSigniture()
        {
            Singletons.DigitalSignatureVerification.Dispose();
        }
    }
}
