#!/usr/bin/env bash
# Writes the dialing location of the stand-ins' settings (TELEPHONY_SETTINGS, else stubs/telephony.ini)
# into the registry values that the programs' RegistryController reads (Mono's registry), and creates
# the HKCU key named as the first argument, if any.
settings=${TELEPHONY_SETTINGS:-$(dirname "$0")/telephony.ini}
value() { sed -n "s/^$1=//p" "$settings" | tr -d '\r'; }
csharp -e "
var locations = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\");
locations.SetValue(\"CurrentID\", \"1\");
var location = locations.CreateSubKey(\"Location1\");
location.SetValue(\"Country\", \"$(value Country)\");
location.SetValue(\"AreaCode\", \"$(value AreaCode)\");
location.SetValue(\"OutsideAccess\", \"$(value OutsideAccess)\");
if (@\"$1\" != \"\") Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"$1\");
"
