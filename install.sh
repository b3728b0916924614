#!/bin/sh
# Installs, from Debian's packages, what Typer's build, tests and start need beside the .NET SDK
# and gcc: Mono (runs the net48 program and tests), libgdiplus (System.Drawing), Xvfb with xauth
# (a display for xvfb-run), openbox (a window manager, which Mono needs for the active window),
# xdotool (real key presses in a test), xdg-utils (opens "How to use?" in the browser) and
# fonts-noto-core (Ol Chiki in the text boxes).
set -e
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends \
  mono-complete libgdiplus xvfb xauth openbox xdotool xdg-utils fonts-noto-core
