/*
 * Calls SDL_SetMainReady and initializes SDL's video subsystem once, using a static flag so later
 * calls do nothing.
 */
using SDL2;

namespace TE.SDL2
{
	static class SDL2_InitHelper
	{
		private static bool initialized;
		
		public static void SDL2_InitIfNeeded()
		{
			if (!initialized)
			{
				SDL.SDL_SetMainReady();
				SDL.SDL_Init(SDL.SDL_INIT_VIDEO);
				
				initialized = true;
			}
		}
	}
}
