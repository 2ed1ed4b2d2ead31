/* Stand-in for the game's native device plug-in "native" (libnative.so on the phone), which is not here.
   FApp.Init calls MonoInterface_Init with the data path; there is no device to set up, so it does nothing. */
void MonoInterface_Init(const char *dataPath)
{
	(void)dataPath;
}
