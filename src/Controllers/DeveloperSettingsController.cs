/*
 * Reads and writes the point-of-sale settings file pos_config.json in the machine-wide application
 * data folder, under LanlenorConfig. The GET action reports the stored POS id, store id, gateway
 * IP and language. The POST action merges non-blank form fields into the stored file and writes it
 * back. Both actions rebuild the path on each request and deserialize into AppConfig with
 * Json.NET; failures are logged and returned as error responses.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Couchbase.Lite;
using Newtonsoft.Json;
using Serilog.Configuration;
using LanlenorDbService.Modules;
using GalvoLin.RequestModels;
using GalvoLin.Modules;

namespace GalvoLin.Controllers
{
    [ApiController]
    [Route("api/developers-settings")]
    public class DeveloperSettingsController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<DeveloperSettingsController> _logger;
        public DeveloperSettingsController(
            DatabaseModule databaseModule,
            ILogger<DeveloperSettingsController> logger)
        {
            // Only the logger is null-checked; the database's default collection is opened once
            // per controller instance.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            var db = databaseModule.GetDatabase();
            _collection = db.GetDefaultCollection();
        }


        [HttpGet("get-settings")]
        public IActionResult GetLists()
        {
            try
            {
                // Get the Common AppData path
                string commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // CommonApplicationData is a machine-wide folder, so both actions work on one
                // shared file rather than a per-user copy.
                string configDirPath = Path.Combine(commonPath, "LanlenorConfig");
                string filePath = Path.Combine(configDirPath, "pos_config.json");

                // All four fields start empty, so a missing file or an incomplete config yields
                // four empty strings rather than an error.
                string pos_id = "", store_id = "", gateway_ip = "", language = "";

                // Check if the file exists
                if (System.IO.File.Exists(filePath))
                {
                    // Malformed JSON makes DeserializeObject throw, which the catch turns into an
                    // error response; a file holding only a JSON null deserializes to null and is
                    // treated like a missing file.
                    string json = System.IO.File.ReadAllText(filePath);
                    
                    // Deserialize to AppConfig
                    var appConfig = JsonConvert.DeserializeObject<AppConfig>(json);

                    // Values are returned only when POS id, store id and gateway IP are all
                    // non-blank; otherwise all four stay empty, including language even if it is
                    // set. Language itself isn't checked and can come back null.
                    if (appConfig != null && 
                        !string.IsNullOrWhiteSpace(appConfig.PosId) && 
                        !string.IsNullOrWhiteSpace(appConfig.StoreId) && 
                        !string.IsNullOrWhiteSpace(appConfig.GatewayIp))
                    {
                        pos_id = appConfig.PosId;
                        store_id = appConfig.StoreId;
                        gateway_ip = appConfig.GatewayIp;
                        language = appConfig.Language;
                    }
                }

                var datatosend = new
                {
                    pos_id = pos_id,
                    store_id = store_id,
                    gateway_ip = gateway_ip,
                    language = language
                };

                return ResponseHelper.OkResponse(datatosend);
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }
        [HttpPost("update-settings")]
        public IActionResult UpdateSettings([FromForm] DeveloperSettingsRequest request)
        {
            try
            {
                // A null request is answered with an error before any file is touched.
                if (request == null)
                {
                    return ResponseHelper.ErrorResponse("Invalid payload.");
                }

                // Get the Common AppData path
                string commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                
                // Set the full path for the config file
                string configDirPath = Path.Combine(commonPath, "LanlenorConfig");
                string filePath = Path.Combine(configDirPath, "pos_config.json");

                // CreateDirectory does nothing if the folder already exists, so the first save
                // also creates the folder.
                Directory.CreateDirectory(configDirPath);

                // Load existing config (if any) to preserve unmodified fields
                AppConfig appConfig;
                if (System.IO.File.Exists(filePath))
                {
                    string existingJson = System.IO.File.ReadAllText(filePath);
                    // A file that deserializes to null is replaced by a fresh AppConfig, whose
                    // fields start at the type's defaults.
                    appConfig = JsonConvert.DeserializeObject<AppConfig>(existingJson) ?? new AppConfig();
                }
                else
                {
                    appConfig = new AppConfig();
                }

                // Apply partial updates — only overwrite fields that were provided
                if (!string.IsNullOrWhiteSpace(request.pos_id))
                    appConfig.PosId = request.pos_id;
                
                // Blank or whitespace-only values leave the stored value as it is, so this action
                // can replace a field but never clear it.
                if (!string.IsNullOrWhiteSpace(request.store_id))
                    appConfig.StoreId = request.store_id;
                
                if (!string.IsNullOrWhiteSpace(request.gateway_ip))
                    appConfig.GatewayIp = request.gateway_ip;

                if (!string.IsNullOrWhiteSpace(request.language))
                    appConfig.Language = request.language;

                // Serialize cleanly
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented
                };
                
                string json = JsonConvert.SerializeObject(appConfig, settings);

                // Write to a temp file, then copy it over the config file
                string tempFilePath = filePath + ".tmp";
                // The full JSON goes to the .tmp file first, so a failed write leaves the existing
                // config untouched; Copy with overwrite true then replaces it, and the temp file
                // is removed.
                System.IO.File.WriteAllText(tempFilePath, json, System.Text.Encoding.UTF8);
                System.IO.File.Copy(tempFilePath, filePath, true);
                System.IO.File.Delete(tempFilePath);
                // The response echoes the merged config, including fields kept from the file.
                var datatosend = new
                {
                    pos_id = appConfig.PosId,
                    store_id = appConfig.StoreId,
                    gateway_ip = appConfig.GatewayIp,
                    language = appConfig.Language
                };

                return ResponseHelper.OkResponse(datatosend, "Settings updated successully.");
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Error updating setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

    }


}
