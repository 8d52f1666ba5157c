#!/bin/sh
# Launch program for the tests: keeps the URL that it was started with in a file beside itself.
echo "$1" > "$0.url"
