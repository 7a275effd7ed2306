using NetWiCoLib;
using System;
using System.Globalization;
using System.Net.Sockets;

namespace NetWiCoSimpleUDPClient
{
    /// <summary>
    /// NetWiCo Simple UDP Client: Z INI souboru načte definované konexe, vytvoří datový soubor v požadovaném formátu a naplní jej daty příslušících definovaným konexím.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Výchozí bod pro spuštění
        /// </summary>
        /// <param name="args">args[0] identifikuje název konexe. args[1] identifikuje případný požadavek na načtení hodnoty bez ustáleného stavu</param>
        static void Main(string[] args)
        {
            String netName = "";
            Boolean errors = false;
            Boolean getFast = false;

            //1. argument určuje vyhledávaná konexi
            if (args.Length > 0 && args[0].Length > 0)
            {
                netName = args[0];
                Console.WriteLine("Načítám hodnotu z váhy {0}", netName);
            }
            else
                Console.WriteLine("Načítám hodnoty ze všech nakonfigurovaných vah.");

            //2. argument určuje, zda má být načtena hodnota bez ustáleného stavu
            if (args.Length > 1 && args[1].ToLower().Trim().Equals("fast"))
            {
                Console.WriteLine("Rychlé načtení hodnoty ... ");
                getFast = true;
            }

            //načte konexe definované v INI souborech
            //pokud je definován název konexe (argument programu) aplikuje se načítání na konexi pouze s tímto názvem
            IniReader iniFiles = new IniReader();
            try
            {
                // The pattern picks up every file named "server" plus one character plus ".ini",
                // each giving one entry in Data.
                iniFiles.ReadFromIniFiles("server?.ini", "SerialPort, Format, Timer");
            }
            catch (IniFileParseException ex)
            {
                Console.WriteLine(ex.Message);
                errors = true;
            }
            catch (IniFileNotFoundException ex)
            {
                Console.WriteLine(ex.Message);
                errors = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}\n\r{1}", ex.Message, ex.StackTrace);
                errors = true;
            }

            // If reading the configuration failed, no scale is queried and the program goes
            // straight to the pause.
            if (!errors)
            {
                foreach (Ini iniFile in iniFiles.Data)
                {
                    // With no name given every configured connection is read; with a name, only
                    // connections whose NetName matches it ignoring case, so several files with
                    // the same name are all read.
                    if (netName != String.Empty && netName.Equals(iniFile.Network.NetName, StringComparison.InvariantCultureIgnoreCase) || netName == String.Empty)
                    {
                        //Vytvoření vybrané váhy
                        NetWiCoUDPClient waga = new NetWiCoUDPClient();
                        // The same five-second limit applies to every scale, whatever its
                        // configuration says.
                        waga.SecondsBeforeExpiration = 5;
                        waga.ServerIpAddressString = iniFile.Network.ServerIpAddress;
                        waga.ServerUdpPort = iniFile.Network.ServerUdpPort;

                        //Vytvoření výstupního souboru produkující poslední hodnoty vah v rámci jednoho souboru
                        FileOutput fileOutput = new FileOutput(iniFile.Output.ValuesInFileCount, iniFile.Output.ValuesInFileIndex);
                        // An empty File setting turns off writing to the data file for this scale;
                        // the value is still printed.
                        fileOutput.FileSend = iniFile.Output.File.Length > 0;
                        if (fileOutput.FileSend)
                        {
                            fileOutput.FileName = iniFile.Output.File;

                            // Without a pattern the date format is left null, so FileOutput is
                            // given no custom date format.
                            if (iniFile.Output.FullDateTimePattern != String.Empty)
                            {
                                fileOutput.dateFormatInfo = new DateTimeFormatInfo();
                                fileOutput.dateFormatInfo.FullDateTimePattern = iniFile.Output.FullDateTimePattern;
                            }
                            else
                                fileOutput.dateFormatInfo = null;
                        }


                        //načte hodnotu z váhy a zobrazí obsah
                        NetWiCoUDPClient.WeightData data = new NetWiCoUDPClient.WeightData();
                        int weightValue = 0;
                        // In fast mode only TryGetValue runs; otherwise only TryGetStandStillValue
                        // runs. The short-circuit picks exactly one request per scale, and a
                        // failure of that one request lands in the error branch.
                        if ((getFast || waga.TryGetStandStillValue((int)iniFile.Network.NetId, out weightValue)) && (!getFast || waga.TryGetValue((int)iniFile.Network.NetId, out data)))
                        {
                            // The fast request fills WeightData instead of the int, so the
                            // displayed value is copied out here before printing and saving.
                            if(getFast)
                                weightValue = data.DisplayValue;

                            Console.WriteLine("Váha {0} = {1}", iniFile.Network.NetName, weightValue);

                            //Uložení aktuální hode k váze do datového souboru
                            if (!fileOutput.SetLastValue(weightValue))
                            {
                                Console.WriteLine("Chyba při zápisu váhy do souboru.");
                                errors = true;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Chyba komunikace s váhou.");
                            // Prints the echo reply to help tell a network problem apart from a
                            // scale that did not settle.
                            Console.WriteLine(waga.SendEcho());
                            errors = true;
                        }
                    }
                }
            }

            //při chybě / vypsání zprávy uživateli pokračovat v programu/ukončit
            if (errors)
            {
                Console.WriteLine();
                Console.WriteLine("Pokračujte stisktnutím libovolné klávesy ...");
                Console.ReadKey();
            }
        }
    }
}
