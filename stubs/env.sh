# Stands in for the Windows environment setup.exe expects; source it from the repo root
# before running setup.exe under Mono:  . stubs/env.sh
# Backslashed paths (MONO_IOMAP), the native DLL stand-ins (stubs/win32/lib), notepad.exe on
# PATH (stubs/), and the Xvfb display :99 unless DISPLAY is set. Sourcing it twice is harmless.
_stubs=$(cd "$(dirname "${BASH_SOURCE:-stubs/env.sh}")" && pwd)
export MONO_IOMAP=all
case ":${LD_LIBRARY_PATH:-}:" in *":$_stubs/win32/lib:"*) ;;
  *) export LD_LIBRARY_PATH="$_stubs/win32/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" ;; esac
case ":$PATH:" in *":$_stubs:"*) ;; *) export PATH="$_stubs:$PATH" ;; esac
export DISPLAY="${DISPLAY:-:99}"
unset _stubs
