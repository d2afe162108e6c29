namespace PlaceholderResonanceAudio { }
