namespace PlaceholderPlayMaker { }
