/* Stand-in for mdf.dll, the maker's native library, which cannot be had here.
   gka answers 0, so a folder opened from the list opens in place (Aca.lcb). */
signed char gka(void) {
	return 0;
}
