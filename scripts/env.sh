# Shared settings of the start and test commands: the run folder, the ports, and Mono's file
# registry rendered from config/registry (placeholders @ROOT@, @RUN@, @SQLPORT@).
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="${RUN:-/tmp/visualgroups}"
SQLPORT="${SQLPORT:-14330}"
SMTPPORT=2525
export WEBPORT="${WEBPORT:-8080}" FCGIPORT="${FCGIPORT:-9000}"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$RUN/registry"
mkdir -p "$RUN/log" "$RUN/install/images" "$RUN/install/iisfiles/avatars" "$RUN/sql"
if [ ! -d "$MONO_REGISTRY_PATH" ]; then
    (cd "$ROOT/config/registry" && find . -name values.xml) | while read -r f; do
        mkdir -p "$MONO_REGISTRY_PATH/$(dirname "$f")"
        sed -e "s#@ROOT@#$ROOT#g" -e "s#@RUN@#$RUN#g" -e "s#@SQLPORT@#$SQLPORT#g" "$ROOT/config/registry/$f" > "$MONO_REGISTRY_PATH/$f"
    done
fi
cp -n "$ROOT"/EvvaNia/images/*.png "$RUN/install/images/"
[ -d "$RUN/pbx" ] || cp -r "$ROOT/config/pbx" "$RUN/"
# The first built copy of a program: exe NAME
exe() { ls "$ROOT"/$1/bin/*/net48/$2 2>/dev/null | head -1; }
