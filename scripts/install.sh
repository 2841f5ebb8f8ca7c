#!/usr/bin/env bash
# Debian packages the program needs: Mono (runtime and the framework libraries the code uses),
# the FastCGI host and nginx. The dotnet SDK (build) comes with the machine.
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-runtime mono-fastcgi-server4 nginx-light libgdiplus ca-certificates-mono \
  libmono-system-web4.0-cil libmono-system-data4.0-cil libmono-system-drawing4.0-cil \
  libmono-system-configuration4.0-cil libmono-system-net-http4.0-cil curl psmisc >/dev/null
