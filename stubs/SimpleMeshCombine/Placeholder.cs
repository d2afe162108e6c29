namespace PlaceholderSimpleMeshCombine { }
