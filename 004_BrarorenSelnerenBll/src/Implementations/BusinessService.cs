/*
 * Computes a lower and an upper time bound for a given current from a set of band settings. The
 * two public phase methods evaluate long-time, short-time and instantaneous helpers, raise the
 * long-time result to a floor, and return the smallest band that is switched on. In the helpers, 0
 * means the band is switched off and PositiveInfinity means the current is below that band's
 * pickup level, so Math.Min ignores it on its own. Two ground methods apply the same scheme to a
 * single band. Computed results are rounded to three decimals.
 */
namespace Braroren.Selneren.Bll.Implementations
{
    using System;
    using Braroren.Selneren.Bll.Interfaces;
    using Braroren.Selneren.Common;

    public class BusinessService : IBusinessService
    {
        private const double ConstantDoubleZero = 0;

        private const double ConstantDoubleZeroDotEight = 0.8;

        private const double ConstantDoubleZeroDotEightyFive = 0.85;

        private const double ConstantDoubleZeroDotNine = 0.9;

        private const double ConstantDoubleOne = 1;

        private const double ConstantDoubleOneDotZeroFive = 1.05;

        private const double ConstantDoubleOneDotOne = 1.1;

        private const double ConstantDoubleOneDotFifteen = 1.15;

        private const double ConstantDoubleOneDotTwo = 1.2;

        private const double ConstantDoubleTwo = 2;

        private const int ConstantIntThree = 3;

        private const double ConstantDoubleSix = 6.0;

        private const double ConstantDoubleTen = 10;

        private const double ConstantDoubleTwenty = 20;

        private const double ConstantDoubleTwentyFive = 25;

        private const double ConstantDoubleThirty = 30;

        private const double ConstantDoubleFifty = 50;

        private const double ConstantDoubleEighty = 80;

        /// <summary>
        /// Lower bound for a phase current. The long-time band uses currentIr capped at currentIn,
        /// while the short-time band receives the uncapped currentIr.
        /// </summary>
        public double CalculatePhaseMinimumValue(double calculatedCurrent, double currentIr, double currentIsd, double currentIi, double longTimeTr, bool isI2tOnShort, double shortTimeTsd, double currentIn)
        {
            double currentIrWithConditionIn = currentIr;
            if (currentIrWithConditionIn > currentIn)
            {
                currentIrWithConditionIn = currentIn;
            }

            double longTimeDelayMinimumValue = this.CalculateLongTimeDelayMinimumValue(calculatedCurrent, currentIrWithConditionIn, longTimeTr);
            // The long-time result is raised to a floor: shortTimeTsd − 25 when currentIsd is set,
            // otherwise 20. With currentIsd set and shortTimeTsd 125, a long-time value of 60
            // becomes 100. If the long-time helper returned 0 because an input was zero, the floor
            // still applies.
            if (!Utils.IsDoubleEquals(currentIsd, ConstantDoubleZero) && longTimeDelayMinimumValue < shortTimeTsd - ConstantDoubleTwentyFive)
            {
                longTimeDelayMinimumValue = shortTimeTsd - ConstantDoubleTwentyFive;
            }
            else if (Utils.IsDoubleEquals(currentIsd, ConstantDoubleZero) && longTimeDelayMinimumValue < ConstantDoubleTwenty)
            {
                longTimeDelayMinimumValue = ConstantDoubleTwenty;
            }

            double shortTimeDelayMinimumValue = this.CalculateShortTimeDelayMinimumValue(isI2tOnShort, calculatedCurrent, currentIsd, currentIr, shortTimeTsd);
            double instantaneousMinimumValue = this.CalculateInstantaneousMinimumValue(calculatedCurrent, currentIi);

            // A band that returned 0 is switched off and is left out. The long-time value always
            // takes part, so with no other band it is returned unchanged.
            double min = longTimeDelayMinimumValue;
            if (!Utils.IsDoubleEquals(shortTimeDelayMinimumValue, ConstantDoubleZero) && !Utils.IsDoubleEquals(instantaneousMinimumValue, ConstantDoubleZero))
            {
                min = Math.Min(Math.Min(longTimeDelayMinimumValue, shortTimeDelayMinimumValue), instantaneousMinimumValue);
            }
            else if (!Utils.IsDoubleEquals(shortTimeDelayMinimumValue, ConstantDoubleZero))
            {
                min = Math.Min(longTimeDelayMinimumValue, shortTimeDelayMinimumValue);
            }
            else if (!Utils.IsDoubleEquals(instantaneousMinimumValue, ConstantDoubleZero))
            {
                min = Math.Min(longTimeDelayMinimumValue, instantaneousMinimumValue);
            }

            return min;
        }

        /// <summary>
        /// Upper bound, mirroring the minimum: the long-time floor is shortTimeTsd + 50, or 80
        /// without currentIsd. The bands are still combined with Math.Min, because the fastest
        /// enabled band limits the result.
        /// </summary>
        public double CalculatePhaseMaximumValue(double calculatedCurrent, double currentIr, double currentIsd, double currentIi, double longTimeTr, bool isI2tOnShort, double shortTimeTsd, double currentIn)
        {
            var currentIrWithConditionIn = currentIr;
            if (currentIrWithConditionIn > currentIn)
            {
                currentIrWithConditionIn = currentIn;
            }

            double longTimeDelayMaximumValue = this.CalculateLongTimeDelayMaximumValue(calculatedCurrent, currentIrWithConditionIn, longTimeTr);
            if (!Utils.IsDoubleEquals(currentIsd, ConstantDoubleZero) && longTimeDelayMaximumValue < shortTimeTsd + ConstantDoubleFifty)
            {
                longTimeDelayMaximumValue = shortTimeTsd + ConstantDoubleFifty;
            }
            else if (Utils.IsDoubleEquals(currentIsd, ConstantDoubleZero) && longTimeDelayMaximumValue < ConstantDoubleEighty)
            {
                longTimeDelayMaximumValue = ConstantDoubleEighty;
            }

            double shortTimeDelayMaximumValue = this.CalculateShortTimeDelayMaximumValue(isI2tOnShort, calculatedCurrent, currentIsd, currentIr, shortTimeTsd);
            double instantaneousMaximumValue = this.CalculateInstantaneousMaximumValue(calculatedCurrent, currentIi);

            double max = longTimeDelayMaximumValue;
            if (!Utils.IsDoubleEquals(shortTimeDelayMaximumValue, ConstantDoubleZero) && !Utils.IsDoubleEquals(instantaneousMaximumValue, ConstantDoubleZero))
            {
                max = Math.Min(Math.Min(longTimeDelayMaximumValue, shortTimeDelayMaximumValue), instantaneousMaximumValue);
            }
            else if (!Utils.IsDoubleEquals(shortTimeDelayMaximumValue, ConstantDoubleZero))
            {
                max = Math.Min(longTimeDelayMaximumValue, shortTimeDelayMaximumValue);
            }
            else if (!Utils.IsDoubleEquals(instantaneousMaximumValue, ConstantDoubleZero))
            {
                max = Math.Min(longTimeDelayMaximumValue, instantaneousMaximumValue);
            }

            return max;
        }

        /// <summary>
        /// Returns 0 if any input is zero, and PositiveInfinity when the current is at or below
        /// 1.05 × currentIr. Otherwise the log ratio is normalised so that at exactly 6 × currentIr
        /// the result equals 0.8 × longTimeTr − 20. With longTimeTr 1000, that gives 780. The
        /// result rises without limit as the current approaches the 1.05 pickup.
        /// </summary>
        private double CalculateLongTimeDelayMinimumValue(double currentIrMultiplied, double currentIr, double longTimeTr)
        {
            var result = ConstantDoubleZero;
            if (!Utils.IsDoubleEquals(currentIrMultiplied, ConstantDoubleZero) &&
                !Utils.IsDoubleEquals(currentIr, ConstantDoubleZero) &&
                !Utils.IsDoubleEquals(longTimeTr, ConstantDoubleZero))
            {
                if (currentIrMultiplied > ConstantDoubleOneDotZeroFive * currentIr)
                {
                    result = (ConstantDoubleZeroDotEight * longTimeTr) / Math.Log(Math.Pow(ConstantDoubleSix / ConstantDoubleOneDotZeroFive, ConstantDoubleTwo) / (Math.Pow(ConstantDoubleSix / ConstantDoubleOneDotZeroFive, ConstantDoubleTwo) - ConstantDoubleOne)) *
                    Math.Log(Math.Pow(currentIrMultiplied / (ConstantDoubleOneDotZeroFive * currentIr), ConstantDoubleTwo) / (Math.Pow(currentIrMultiplied / (ConstantDoubleOneDotZeroFive * currentIr), ConstantDoubleTwo) - ConstantDoubleOne)) - ConstantDoubleTwenty;
                }
                else
                {
                    result = double.PositiveInfinity;
                }
            }

            // Math.Round leaves PositiveInfinity unchanged, so the out-of-range marker survives
            // rounding.
            return Math.Round(result, 3);
        }

        /// <summary>
        /// Same shape as the minimum, with pickup at 1.2 × currentIr and reference term (6 − 1)².
        /// At 6 × currentIr the ratio equals 5, so the result is longTimeTr + 30. With longTimeTr
        /// 1000, that gives 1030.
        /// </summary>
        private double CalculateLongTimeDelayMaximumValue(double currentIrMultiplied, double currentIr, double longTimeTr)
        {
            var result = ConstantDoubleZero;
            if (!Utils.IsDoubleEquals(currentIrMultiplied, ConstantDoubleZero) &&
                !Utils.IsDoubleEquals(currentIr, ConstantDoubleZero) &&
                !Utils.IsDoubleEquals(longTimeTr, ConstantDoubleZero))
            {
                if (currentIrMultiplied > ConstantDoubleOneDotTwo * currentIr)
                {
                    result = (longTimeTr / Math.Log(Math.Pow(ConstantDoubleSix - ConstantDoubleOne, ConstantDoubleTwo) / (Math.Pow(ConstantDoubleSix - ConstantDoubleOne, ConstantDoubleTwo) - ConstantDoubleOne))) *
                    Math.Log(Math.Pow(currentIrMultiplied / (ConstantDoubleOneDotTwo * currentIr), ConstantDoubleTwo) / (Math.Pow(currentIrMultiplied / (ConstantDoubleOneDotTwo * currentIr), ConstantDoubleTwo) - ConstantDoubleOne)) + ConstantDoubleThirty;
                }
                else
                {
                    result = double.PositiveInfinity;
                }
            }

            return Math.Round(result, 3);
        }

        /// <summary>
        /// Returns 0 when shortTimeTsd or currentIsd is zero, and PositiveInfinity at or below 0.9
        /// × currentIsd. Otherwise the result is flat at shortTimeTsd − 25, except when isI2tOn is
        /// true and the current is at most 10 × currentIr. In that case the flat value is scaled by
        /// (10 × currentIr / current)², and the two formulas meet exactly at 10 × currentIr.
        /// </summary>
        private double CalculateShortTimeDelayMinimumValue(bool isI2tOn, double currentIsdWithPercentage, double currentIsd, double currentIr, double shortTimeTsd)
        {
            var result = ConstantDoubleZero;
            if (!Utils.IsDoubleEquals(shortTimeTsd, ConstantDoubleZero) &&
                !Utils.IsDoubleEquals(currentIsd, ConstantDoubleZero))
            {
                if (currentIsdWithPercentage > ConstantDoubleZeroDotNine * currentIsd)
                {
                    if (!isI2tOn)
                    {
                        result = shortTimeTsd - ConstantDoubleTwentyFive;
                    }
                    else if (isI2tOn && !Utils.IsDoubleEquals(currentIsdWithPercentage, ConstantDoubleZero) && !Utils.IsDoubleEquals(currentIr, ConstantDoubleZero))
                    {
                        if (currentIsdWithPercentage > ConstantDoubleTen * currentIr)
                        {
                            result = shortTimeTsd - ConstantDoubleTwentyFive;
                        }
                        else
                        {
                            // Example: currentIr 100, current 500, shortTimeTsd 125 gives 1000² ×
                            // 100 / 500² = 400.
                            result = Math.Pow(ConstantDoubleTen * currentIr, ConstantIntThree - 1) * (shortTimeTsd - ConstantDoubleTwentyFive) / Math.Pow(currentIsdWithPercentage, ConstantDoubleTwo);
                        }
                    }
                    else
                    {
                        result = shortTimeTsd - ConstantDoubleTwentyFive;
                    }
                }
                else
                {
                    result = double.PositiveInfinity;
                }
            }

            return Math.Round(result, 3);
        }

        /// <summary>
        /// Mirrors the short-time minimum, with pickup above 1.1 × currentIsd and flat value
        /// shortTimeTsd + 50, scaled the same way below 10 × currentIr when isI2tOn is true.
        /// </summary>
        private double CalculateShortTimeDelayMaximumValue(bool isI2tOn, double currentIsdWithPercentage, double currentIsd, double currentIr, double shortTimeTsd)
        {
            var result = ConstantDoubleZero;
            if (!Utils.IsDoubleEquals(shortTimeTsd, ConstantDoubleZero) &&
                !Utils.IsDoubleEquals(currentIsd, ConstantDoubleZero))
            {
                if (currentIsdWithPercentage > ConstantDoubleOneDotOne * currentIsd)
                {
                    if (!isI2tOn)
                    {
                        result = shortTimeTsd + ConstantDoubleFifty;
                    }
                    else if (isI2tOn && !Utils.IsDoubleEquals(currentIsdWithPercentage, ConstantDoubleZero) && !Utils.IsDoubleEquals(currentIr, ConstantDoubleZero))
                    {
                        if (currentIsdWithPercentage > ConstantDoubleTen * currentIr)
                        {
                            result = shortTimeTsd + ConstantDoubleFifty;
                        }
                        else
                        {
                            result = Math.Pow(ConstantDoubleTen * currentIr, ConstantIntThree - 1) * (shortTimeTsd + ConstantDoubleFifty) / Math.Pow(currentIsdWithPercentage, ConstantDoubleTwo);
                        }
                    }
                    else
                    {
                        result = shortTimeTsd + ConstantDoubleFifty;
                    }
                }
                else
                {
                    result = double.PositiveInfinity;
                }
            }

            return Math.Round(result, 3);
        }

        /// <summary>
        /// Returns a fixed 20 once the current exceeds 0.85 × currentIi. With currentIi 1000, a
        /// current of 860 gives 20 and a current of 850 gives PositiveInfinity.
        /// </summary>
        private double CalculateInstantaneousMinimumValue(double currentIiWithPercentage, double currentIi)
        {
            var result = ConstantDoubleTwenty;

            // For value 'OFF', get result of 0.
            if (Utils.IsDoubleEquals(currentIi, ConstantDoubleZero))
            {
                result = ConstantDoubleZero;
            }
            else
            {
                if (currentIiWithPercentage <= ConstantDoubleZeroDotEightyFive * currentIi)
                {
                    result = double.PositiveInfinity;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a fixed 80 once the current exceeds 1.15 × currentIi, and PositiveInfinity at or
        /// below that level.
        /// </summary>
        private double CalculateInstantaneousMaximumValue(double currentIiWithPercentage, double currentIi)
        {
            var result = ConstantDoubleEighty;

            // For value 'OFF', get result of 0.
            if (Utils.IsDoubleEquals(currentIi, ConstantDoubleZero))
            {
                result = ConstantDoubleZero;
            }
            else
            {
                if (currentIiWithPercentage <= ConstantDoubleOneDotFifteen * currentIi)
                {
                    result = double.PositiveInfinity;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when groundTimeTg is zero. Above currentIn the result is flat at groundTimeTg
        /// − 25, whatever the pickup and isI2tOn. Below currentIn, the pickup is 0.9 × currentIg,
        /// and with isI2tOn the flat value is scaled by (currentIn / current)². Example: currentIn
        /// 100, current 50, groundTimeTg 125 gives 10000 × 100 / 2500 = 400.
        /// </summary>
        public double CalculateGroundMinimumValue(bool isI2tOn, double currentIgWithPercentage, double currentIg, double currentIn, double groundTimeTg)
        {
            var result = ConstantDoubleZero;
            if (!Utils.IsDoubleEquals(groundTimeTg, ConstantDoubleZero))
            {
                if (currentIgWithPercentage > currentIn)
                {
                    result = groundTimeTg - ConstantDoubleTwentyFive;
                }
                else
                {
                    if (currentIgWithPercentage > ConstantDoubleZeroDotNine * currentIg)
                    {
                        if (isI2tOn && !Utils.IsDoubleEquals(currentIgWithPercentage, ConstantDoubleZero) && !Utils.IsDoubleEquals(currentIn, ConstantDoubleZero))
                        {
                            result = Math.Pow(currentIn, ConstantDoubleTwo) * (groundTimeTg - ConstantDoubleTwentyFive) / Math.Pow(currentIgWithPercentage, ConstantDoubleTwo);
                        }
                        else
                        {
                            result = groundTimeTg - ConstantDoubleTwentyFive;
                        }
                    }
                    else
                    {
                        result = double.PositiveInfinity;
                    }
                }
            }

            return Math.Round(result, 3);
        }

        /// <summary>
        /// Mirrors the ground minimum, with pickup above 1.1 × currentIg and flat value
        /// groundTimeTg + 50. The scaled and flat values meet when the current equals currentIn.
        /// </summary>
        public double CalculateGroundMaximumValue(bool isI2tOn, double currentIgWithPercentage, double currentIg, double currentIn, double groundTimeTg)
        {
            var result = ConstantDoubleZero;
            if (!Utils.IsDoubleEquals(groundTimeTg, ConstantDoubleZero))
            {
                if (currentIgWithPercentage > currentIn)
                {
                    result = groundTimeTg + ConstantDoubleFifty;
                }
                else
                {
                    if (currentIgWithPercentage > ConstantDoubleOneDotOne * currentIg)
                    {
                        if (isI2tOn && !Utils.IsDoubleEquals(currentIgWithPercentage, ConstantDoubleZero) && !Utils.IsDoubleEquals(currentIn, ConstantDoubleZero))
                        {
                            result = Math.Pow(currentIn, ConstantDoubleTwo) * (groundTimeTg + ConstantDoubleFifty) / Math.Pow(currentIgWithPercentage, ConstantDoubleTwo);
                        }
                        else
                        {
                            result = groundTimeTg + ConstantDoubleFifty;
                        }
                    }
                    else
                    {
                        result = double.PositiveInfinity;
                    }
                }
            }

            return Math.Round(result, 3);
        }
    }
}
