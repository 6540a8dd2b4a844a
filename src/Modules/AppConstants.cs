/*
 * Holds process-wide settings in mutable static fields and syncs three of them with
 * pos_config.json under the machine's common application-data folder. When the file exists and all
 * three values are non-blank, LoadPosConfig overwrites the defaults. When the file is missing, it
 * writes the current field values out as a new file. Code that reads POS_ID, STORE_ID or
 * GATEWAY_IP before LoadPosConfig runs sees the built-in defaults.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace GalvoLin.Modules
{
    public static class AppConstants
    {
        public static void LoadPosConfig()
        {
            try
            {
                // CommonApplicationData is shared by all users of the machine, so every account
                // reads the same config file.
                string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dir = Path.Combine(programData, "LanlenorConfig");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    Console.WriteLine("Created directory: " + dir);
                }

                string path = Path.Combine(dir, "pos_config.json");
                if (File.Exists(path))
                {
                    string json = File.ReadAllText(path);
                    var config = JsonConvert.DeserializeObject<AppConfig>(json);
                    // All three values must be non-blank, or none is applied. A partial or
                    // unparsable file leaves every default in place and is not rewritten.
                    if (config != null && !string.IsNullOrWhiteSpace(config.PosId) && !string.IsNullOrWhiteSpace(config.StoreId) && !string.IsNullOrWhiteSpace(config.GatewayIp))
                    {
                        POS_ID = config.PosId;
                        STORE_ID = config.StoreId;
                        GATEWAY_IP = config.GatewayIp;
                    }
                }
                else
                {
                    // The new file takes the current field values, not the AppConfig initializers,
                    // so any change made earlier in the process is what gets persisted.
                    var config = new AppConfig { PosId = POS_ID, StoreId = STORE_ID, GatewayIp = GATEWAY_IP };
                    string json = JsonConvert.SerializeObject(config, Formatting.Indented);
                    File.WriteAllText(path, json);
                    Console.WriteLine("Created config file: " + path);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as no write access to the folder or malformed JSON, is only
                // logged. Startup continues on the defaults.
                Console.WriteLine("Failed to initialize POS config: " + ex.Message);
            }
        }

        /// <summary>
        /// These are plain mutable statics with no locking. A write on one thread is not
        /// coordinated with reads on another.
        /// </summary>
        public static string MACHINE_IP = "http://localhost:5000";
        public static string SECRET_KEY; // the JwtSecretKey setting (appsettings.json), read at start
        public static string DATABASE_NAME = "branchpos_client_db";
        public static int PAGE_LIMIT = 12;
        public static string POS_ID = "2";
        public static string STORE_ID = "3221";
        public static string GATEWAY_IP = "100.79.226.28";
    }

    /// <summary>
    /// Shape of pos_config.json; Language is written but not read by LoadPosConfig.
    /// </summary>
    public class AppConfig
    {
        public string PosId { get; set; } = "2";
        public string StoreId { get; set; } = "3221";
        public string GatewayIp { get; set; } = "100.79.226.28";
        public string Language { get; set; } = "en";
    }
}
