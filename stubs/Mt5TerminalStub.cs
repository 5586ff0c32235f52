// Stand-in for a MetaTrader 5 terminal with the JarvisGoldBridge EA loaded. MT5 and MetaEditor
// are Windows programs that cannot run here; this plays their side of the three exchange files
// in MetaQuotes\Terminal\Common\Files with a price of its own that moves. Stop it with Ctrl+C.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Mt5TerminalStub
{
    static class Program
    {
        private class Position
        {
            public string Action;
            public double Lot;
            public double Price;
        }

        static void Main()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string terminals = Path.Combine(appData, "MetaQuotes\\Terminal");
            string files = Path.Combine(terminals, "Common\\Files");

            // A terminal names its data folder by a hash of its install folder and creates it on
            // its first run.
            StringBuilder id = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(AppDomain.CurrentDomain.BaseDirectory.ToUpperInvariant())))
                    id.Append(b.ToString("X2"));
            }
            string experts = Path.Combine(terminals, id + "\\MQL5\\Experts");
            Directory.CreateDirectory(experts);
            Directory.CreateDirectory(files);
            Console.WriteLine("Terminal data folder: " + Path.Combine(terminals, id.ToString()));

            // The EA is not loaded before it is installed.
            Console.WriteLine("Waiting for JarvisGoldBridge.ex5 in " + experts);
            while (!File.Exists(Path.Combine(experts, "JarvisGoldBridge.ex5"))) Thread.Sleep(500);
            Console.WriteLine("JarvisGoldBridge loaded on XAUUSD");

            JavaScriptSerializer json = new JavaScriptSerializer();
            Random random = new Random();
            List<Position> positions = new List<Position>();
            double bid = 2000.00, balance = 10000.00;
            long ticket = 1000000;
            string signalFile = Path.Combine(files, "jarvis_mt5_signal.json");

            while (true)
            {
                bid = Math.Round(bid + (random.NextDouble() - 0.5) * 2.0, 2);
                double ask = Math.Round(bid + 0.20, 2);

                if (File.Exists(signalFile))
                {
                    try
                    {
                        // A signal that does not parse yet may still be being written; it is
                        // read again on the next tick.
                        Dictionary<string, object> signal = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(signalFile, Encoding.UTF8));
                        File.Delete(signalFile);
                        object action, lotValue;
                        signal.TryGetValue("action", out action);
                        signal.TryGetValue("lot", out lotValue);
                        double lot;
                        if ((Equals(action, "BUY") || Equals(action, "SELL"))
                            && double.TryParse(Convert.ToString(lotValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out lot)
                            && lot > 0)
                        {
                            Position p = new Position { Action = (string)action, Lot = lot, Price = Equals(action, "BUY") ? ask : bid };
                            positions.Add(p);
                            signal["ticket"] = ++ticket;
                            signal["price"] = p.Price;
                            signal["status"] = "FILLED";
                        }
                        else
                        {
                            signal["status"] = "REJECTED";
                        }
                        File.WriteAllText(Path.Combine(files, "jarvis_mt5_result.json"), json.Serialize(signal), Encoding.UTF8);
                        Console.WriteLine("Signal: " + json.Serialize(signal));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Signal not read: " + ex.Message);
                    }
                }

                // XAUUSD is 100 ounces a lot; a buy closes at the bid and a sell at the ask.
                double profit = 0;
                foreach (Position p in positions)
                    profit += (p.Action == "BUY" ? bid - p.Price : p.Price - ask) * p.Lot * 100;

                Dictionary<string, object> telemetry = new Dictionary<string, object>();
                telemetry["symbol"] = "XAUUSD";
                telemetry["bid"] = bid;
                telemetry["ask"] = ask;
                telemetry["balance"] = balance;
                telemetry["equity"] = Math.Round(balance + profit, 2);
                telemetry["positions"] = positions.Count;
                telemetry["time"] = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture);
                File.WriteAllText(Path.Combine(files, "jarvis_mt5_telemetry.json"), json.Serialize(telemetry), Encoding.UTF8);
                Thread.Sleep(1000);
            }
        }
    }
}
