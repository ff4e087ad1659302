/*
 * Checks that AddMoney keeps the balance at or above zero and stores it under the Money pref.
 */
using Managers;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MoneyTests : SceneTest
    {
        [Fact]
        public void AddMoneySavesTheBalanceNeverBelowZeroAndKeepsItInTheFile()
        {
            Load("Menu");

            GameManager.Instance.AddMoney(150);
            Assert.Equal(150, GameManager.Money);
            // 150 minus 400 gives 0 rather than -250, so adding 70 afterwards leaves exactly 70.
            GameManager.Instance.AddMoney(-400);
            Assert.Equal(0, GameManager.Money);
            GameManager.Instance.AddMoney(70);

            PlayerPrefs.Reload();
            Assert.Equal(70, PlayerPrefs.GetInt("Money"));
        }
    }
}
