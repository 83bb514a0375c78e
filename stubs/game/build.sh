#!/usr/bin/env bash
# Builds the game stand-in into stubs/game/build: game.jar with a natives/ folder beside it.
set -e
cd "$(dirname "$0")"
mkdir -p build/classes build/natives
javac -d build/classes Game.java
jar --create --file build/game.jar --main-class Game -C build/classes .
