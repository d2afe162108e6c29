namespace PlaceholderPreloadedTracking { }
