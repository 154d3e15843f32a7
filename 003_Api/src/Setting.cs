using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Api
{
    internal class Categories
    {
        internal static readonly List<string> AdvancedCategories = new List<string>() { "Product", "Security", "Session", "Lockout", "Performance", "UniversalPrinter", "ContextualMenu", "VirtualPrinter", "Logs" };
        internal static readonly List<string> OtherCategories = new List<string>() { "FloatingPanel", "ApplicationPanel", "Taskbar", "FileTransfer", "FileTypesOpenedOnClient", "Color", "SettingsJS", "RemoteApp2JS" };
        internal static readonly List<string> AllCategories = AdvancedCategories.Concat(OtherCategories).ToList<string>();

        /// <summary>
        /// Like the write variant, but succeeds only when the file already exists, and clears the
        /// path otherwise.
        /// </summary>
        internal static bool TryGetOtherFilePath(string category, out string iniFilePath)
        {
            if (!TryGetOtherFilePathForWrite(category, out iniFilePath))
            {
                return false;
            }
            if (!File.Exists(iniFilePath))
            {
                iniFilePath = string.Empty;
                return false;
            }
            return true;
        }

        internal static bool TryGetOtherFilePathForWrite(string category, out string iniFilePath)
        {
            iniFilePath = string.Empty;
            switch (category)
            {
                case "FloatingPanel":
                    // These three files sit one directory above UserDesktopFilesPath; the others
                    // sit inside it.
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"..\floatingpanel.ini");
                    break;
                case "ApplicationPanel":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"..\ApplicationPanel.ini");
                    break;
                case "Taskbar":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"..\taskbar.ini");
                    break;
                case "FileTransfer":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"filetransfer.ini");
                    break;
                case "FileTypesOpenedOnClient":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"FileTypesOpenedOnClient.ini");
                    break;
                case "Color":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"color.ini");
                    break;
                case "SettingsJS":
                    iniFilePath = Path.Combine(Product.WebRootPath, @"software\html5\settings.js");
                    break;
                case "RemoteApp2JS":
                    iniFilePath = Path.Combine(Product.WebRootPath, @"software\remoteapp2.js");
                    break;
            }
            // An unknown category leaves the path empty and returns false.
            return !string.IsNullOrEmpty(iniFilePath);
        }
    }

    /// <summary>
    /// Stops a Setting subclass from resolving back to SettingConverter, which would otherwise
    /// recurse forever when deserializing the concrete type.
    /// </summary>
    public class BaseSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(Setting).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null;
            }
            return base.ResolveContractConverter(objectType);
        }
    }

    public class SettingConverter : JsonConverter
    {
        static JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings { ContractResolver = new BaseSpecifiedConcreteClassConverter() };

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Setting));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            
            // A missing ObjType throws; an unknown value falls back to TextSetting.
            switch (jo["ObjType"].Value<int>())
            {
                case (int)Setting.Types.Choice:
                    return JsonConvert.DeserializeObject<ChoiceSetting>(jo.ToString(), SpecifiedSubclassConversion);
                case (int)Setting.Types.Text:
                    return JsonConvert.DeserializeObject<TextSetting>(jo.ToString(), SpecifiedSubclassConversion);
                default:
                    return JsonConvert.DeserializeObject<TextSetting>(jo.ToString(), SpecifiedSubclassConversion);
            }
        }

        /// <summary>
        /// Only reading is customized; writing uses default serialization, so WriteJson is never
        /// called.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

    public class SettingValue
    {
        public string Value { get; set; }
        public string CustomValue { get; set; } = string.Empty;

        public SettingValue(Setting setting)
        {
            Value = setting.Value;
            if (setting is ChoiceWithCustomSetting cs)
            {
                CustomValue = cs.CustomValue;
            }
        }

        /// <summary>
        /// Throws if the argument is null. Values are compared ordinally.
        /// </summary>
        public bool Equals(SettingValue settingValue)
        {
            return Value == settingValue.Value && CustomValue == settingValue.CustomValue;
        }

        public static implicit operator SettingValue(Setting setting)
        {
            return new SettingValue(setting);
        }
    }
}
