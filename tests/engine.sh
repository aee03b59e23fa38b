#!/bin/sh
# Engine for the launcher tests: logs its arguments and one progress line; given -wait first, it
# runs until <setup>._kill_ appears. The setup file's name is the last argument.
for setup; do :; done
base="${setup%.*}"
echo "args: $*" >> "$base.log"
echo "50" >> "$base._spi_"
if [ "$1" = "-wait" ]; then
    while [ ! -e "$base._kill_" ]; do sleep 0.05; done
fi
echo "done" >> "$base.log"
