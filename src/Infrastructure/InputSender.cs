using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using FXAutoCutPro.Core;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// Types key chords into the foreground window through user32 SendInput.
    /// </summary>
    public static class InputSender
    {
        private const uint InputKeyboard = 1;
        private const uint KeyEventExtendedKey = 0x0001;
        private const uint KeyEventKeyUp = 0x0002;
        private const ushort VkShift = 0x10;
        private const ushort VkControl = 0x11;
        private const ushort VkMenu = 0x12;

        [StructLayout(LayoutKind.Sequential)]
        private struct MouseInput
        {
            public int Dx;
            public int Dy;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct KeybdInput
        {
            public ushort VirtualKey;
            public ushort Scan;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// The union must be as large as its largest member (the mouse input), or SendInput
        /// refuses the size it is given.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InputUnion
        {
            [FieldOffset(0)] public MouseInput Mouse;
            [FieldOffset(0)] public KeybdInput Keyboard;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Input
        {
            public uint Type;
            public InputUnion Data;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint count, Input[] inputs, int size);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);

        /// <summary>
        /// Modifiers down, the key down and up, modifiers up in reverse order, in one SendInput
        /// call so no other input can come between them.
        /// </summary>
        public static void Send(KeyChord chord)
        {
            var modifiers = new List<ushort>();
            if (chord.Ctrl) modifiers.Add(VkControl);
            if (chord.Shift) modifiers.Add(VkShift);
            if (chord.Alt) modifiers.Add(VkMenu);

            var inputs = new List<Input>();
            foreach (var m in modifiers) inputs.Add(Key(m, 0));
            var extended = chord.IsExtended ? KeyEventExtendedKey : 0;
            inputs.Add(Key(chord.VirtualKey, extended));
            inputs.Add(Key(chord.VirtualKey, extended | KeyEventKeyUp));
            for (var i = modifiers.Count - 1; i >= 0; i--) inputs.Add(Key(modifiers[i], KeyEventKeyUp));

            var sent = SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf<Input>());
            if (sent != inputs.Count)
                Logger.Info(string.Format("SendInput sent {0} of {1} events for {2} (error {3})",
                    sent, inputs.Count, chord, Marshal.GetLastWin32Error()));
        }

        /// <summary>
        /// True once Ctrl, Shift and Alt are all up; false on timeout or when the token is
        /// cancelled.
        /// </summary>
        public static bool WaitForModifiersReleased(int timeoutMs, CancellationToken token)
        {
            var deadline = Environment.TickCount64 + timeoutMs;
            while (true)
            {
                if (token.IsCancellationRequested) return false;
                if (!IsDown(VkControl) && !IsDown(VkShift) && !IsDown(VkMenu)) return true;
                if (Environment.TickCount64 >= deadline) return false;
                token.WaitHandle.WaitOne(15);
            }
        }

        /// <summary>
        /// True while the key is down (the high bit of GetAsyncKeyState).
        /// </summary>
        internal static bool IsDown(int virtualKey) { return (GetAsyncKeyState(virtualKey) & 0x8000) != 0; }

        private static Input Key(ushort virtualKey, uint flags)
        {
            return new Input
            {
                Type = InputKeyboard,
                Data = new InputUnion { Keyboard = new KeybdInput { VirtualKey = virtualKey, Flags = flags } }
            };
        }
    }
}
