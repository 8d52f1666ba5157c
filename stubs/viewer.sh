#!/bin/sh
# Stand-in for the PACS viewer workstation, which can't be had here: it only shows the launch URL
# that it was started with.
echo "viewer stand-in started with: $1"
