namespace lorsadex.scope.devices.exergenLXTA
{
    public static class CTemperatureConverter
    {
        /// <summary>
        /// double.Parse throws on null or badly formatted text and uses the current culture.
        /// </summary>
        public static double CelsiusToFahrenheit(string temperatureCelsius)
        {
            // Convert string to double
            double celsius = double.Parse(temperatureCelsius);

            // Convert Celsius to Fahrenheit
            return CelsiusToFahrenheit(celsius);
        }

        public static double CelsiusToFahrenheit(double celsius)
        {
            // Convert Celsius to Fahrenheit
            return (celsius * 9 / 5) + 32;
        }

        public static double FahrenheitToCelsius(string temperatureFahrenheit)
        {
            // Convert string to double
            double fahrenheit = double.Parse(temperatureFahrenheit);

            return FahrenheitToCelsius(fahrenheit);
        }

        public static double FahrenheitToCelsius(double fahrenheit)
        {
            // Convert Fahrenheit to Celsius
            return (fahrenheit - 32) * 5 / 9;
        }
    }
}
