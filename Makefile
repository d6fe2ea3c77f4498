bin/RenreRel.exe: src/Main.cs
	mkdir -p bin
	mcs -out:$@ src/Main.cs

test: bin/RenreRel.exe
	bash tests/run.sh

.PHONY: test
