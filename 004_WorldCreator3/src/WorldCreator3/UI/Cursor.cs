/*
 * Creates one SDL cursor per system cursor kind once, in the static constructor, and later looks
 * them up by kind to switch the active mouse cursor.
 */
using System;
using System.Collections.Generic;
using Veldrid;
using Veldrid.Sdl2;

namespace WorldCreator3.UI
{
    public static class Cursor
    {
        static readonly Dictionary<SDL_SystemCursor, SDL_Cursor> cursors;
        static Cursor()
        {
            cursors = new Dictionary<SDL_SystemCursor, SDL_Cursor>();
            foreach (SDL_SystemCursor c in Enum.GetValues<SDL_SystemCursor>())
                cursors.Add(c, Sdl2Native.SDL_CreateSystemCursor(c));
        }
        public static SDL_Cursor GetSDLCursor(SDL_SystemCursor c) => cursors[c];
        /// <summary>
        /// Looks the cursor up in the table, so every defined kind is available without creating a
        /// new cursor.
        /// </summary>
        public static void Set(SDL_SystemCursor c) => Sdl2Native.SDL_SetCursor(GetSDLCursor(c));
    }
}
