// TransactionBase.cs names the continuous-month helper of 044 (Fenvivia.CConSmybol) through `using DataFeed.ToConMon`.
global using CConSmybol = Fenvivia.CConSmybol;
