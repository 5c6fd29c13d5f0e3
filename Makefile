# Builds the stand-in for the native SDK and COM (stubs/libole32.so), then runs the tests or the
# example under Mono with it: make test, make example TRACE=trace.txt
export LD_LIBRARY_PATH := $(CURDIR)/stubs:$(LD_LIBRARY_PATH)

stubs/libole32.so: stubs/cynorex.c
	gcc -shared -fPIC -O2 -Wall -o $@ $<

test: stubs/libole32.so
	dotnet test tests

TRACE ?= trace.txt
example: stubs/libole32.so
	dotnet build example -v q -nologo
	mono example/bin/Debug/net48/Example.exe $(TRACE)

.PHONY: test example
