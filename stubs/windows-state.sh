#!/bin/bash
# Stands in for the Windows registry state that setup.exe's CheckSystemRequirements reads
# (src/Shell.cs, src/Utils.cs IsWebViewInstalled / CheckWebViewVersion / Registry.FindKey):
# .NET Framework 4.8 (NDP\v4\Full Version + Release) and the WebView2 runtime's uninstall
# entry "Microsoft EdgeWebView" with an msedgewebview2.exe placeholder.
# Writes Mono's registry (HKLM = /etc/mono/registry/LocalMachine) through Microsoft.Win32.Registry.
# Idempotent. Optional env: WEBVIEW_VERSION (default 120.0.2210.91), WEBVIEW_DIR.
set -euo pipefail
WEBVIEW_VERSION=${WEBVIEW_VERSION:-120.0.2210.91}
WEBVIEW_DIR=${WEBVIEW_DIR:-/opt/Microsoft/EdgeWebView/Application}

mkdir -p "$WEBVIEW_DIR"
touch "$WEBVIEW_DIR/msedgewebview2.exe"

tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
cat > "$tmp/state.cs" <<CS
using Microsoft.Win32;
class State { static void Main() {
  using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full")) {
    k.SetValue("Version", "4.8.09032");
    k.SetValue("Release", 528040, RegistryValueKind.DWord);
  }
  using (var k = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Microsoft EdgeWebView")) {
    k.SetValue("DisplayName", "Microsoft Edge WebView2 Runtime");
    k.SetValue("DisplayVersion", "$WEBVIEW_VERSION");
    k.SetValue("InstallLocation", "$WEBVIEW_DIR");
  }
} }
CS
mcs -out:"$tmp/state.exe" "$tmp/state.cs" >/dev/null
mono "$tmp/state.exe"
echo "windows-state: .NET 4.8 (528040) and Microsoft EdgeWebView $WEBVIEW_VERSION at $WEBVIEW_DIR"
