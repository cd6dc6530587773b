/*
 * Asset wrapper that holds a GameSettings instance and registers UI Toolkit converter groups for
 * data binding during subsystem registration, before scenes load. The first group shows booleans
 * and game modes as localized strings, dates and play times in fixed formats, and volume levels as
 * bar graphics. The second group shows integers in brackets. Bindings pick a group by its
 * registered name.
 */
using System;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;

namespace Spacetris.UI
{
    [CreateAssetMenu(fileName = "GameSettings", menuName = "Scriptable Objects/GameSettings")]
    public class GameSettingsSo : ScriptableObject
    {
        public GameSettings GameSettings;

        private static readonly string[] volumeLevelStrings = new string[GameSettings.MaxVolume + 1];

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void RegisterConverters()
        {
            for (int i = 0; i <= GameSettings.MaxVolume; i++)
            {
                // Builds one fixed-width bar per level; for example, level 2 with MaxVolume 3
                // gives [>> ]. The table is filled before the int converter below reads it.
                volumeLevelStrings[ i ] = $"[{new string( '>', i )}{new string( ' ', GameSettings.MaxVolume - i )}]";
            }

            var bindingMappingConverterGroup = new ConverterGroup( "SettingsConverterGroup" );

            // Convert Boolean -> String using stringDatabase multi-locale lookup 
            bindingMappingConverterGroup.AddConverter(
                ( ref bool v ) => LocalizationSettings.StringDatabase.GetLocalizedString( "MyStrings", v ? "On" : "Off" )
            );

            // Convert GameMode -> String using stringDatabase multi-locale lookup 
            bindingMappingConverterGroup.AddConverter(
                ( ref GameMode mode ) => LocalizationSettings.StringDatabase.GetLocalizedString( "MyStrings", mode == GameMode.Casual ? "Casual" : "Classic" )
            );

            bindingMappingConverterGroup.AddConverter(
                ( ref DateTime dt ) => dt.ToString( "yyyy-MM-dd" )
            );

            // Formats as hours:minutes:seconds.tenths, for example 1:05:30.2.
            bindingMappingConverterGroup.AddConverter(
                ( ref TimeSpan t ) => t.ToString( @"h\:mm\:ss\.f" )
            );

            // Indexes the table directly, so only ints 0..MaxVolume are valid for bindings using
            // this group, and other values throw.
            bindingMappingConverterGroup.AddConverter(
                ( ref int v ) => volumeLevelStrings[ v ]
            );

            // Use custom ConverterGroup to package Converters together
            // in an accessible and reusable way. 
            ConverterGroups.RegisterConverterGroup( bindingMappingConverterGroup );

            var intSettingsConverterGroup = new ConverterGroup( "IntSettingsConverterGroup" );

            // Convert int -> bracketed String
            intSettingsConverterGroup.AddConverter(
                ( ref int v ) => $"[{v}]"
            );
            ConverterGroups.RegisterConverterGroup( intSettingsConverterGroup );
        }
    }
}
