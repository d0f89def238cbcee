@rem Start file of package A (installer server stand-in data): writes its arguments to started.txt beside itself.
@echo %*> "%~dp0started.txt"
