/*
 * Keeps the app's competition data in one local SQLite database through a single async connection.
 * The constructor blocks until every table it uses exists. Most methods return the connection's
 * tasks directly for callers to await. A few methods block until they finish, because they wait on
 * the task themselves. Several tables act as single-row stores: their readers take the first row,
 * and SaveConfig empties its table before inserting.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TVCompetition.Models;
using TVCompetition.ViewModels;

namespace TVCompetition.Data
{
    /// <summary>
    /// Shares one connection among all its methods, so create a single instance per database path
    /// and reuse it.
    /// </summary>
    public class CompetitionDatabase
    {
        readonly SQLiteAsyncConnection _database;

        /// <summary>
        /// The second connection argument stores DateTime values as ticks. Each CreateTableAsync
        /// creates its table only if it is missing. Calling Wait on each one means no query can run
        /// before all twelve tables exist.
        /// </summary>
        public CompetitionDatabase(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath, true);
            _database.CreateTableAsync<Competition>().Wait();
            _database.CreateTableAsync<CompetitionUser>().Wait();
            _database.CreateTableAsync<CompetitionQuestion>().Wait();
            _database.CreateTableAsync<CompetitionConfiguration>().Wait();
            _database.CreateTableAsync<CheckAnswerQuestions>().Wait();
            _database.CreateTableAsync<LocalUser>().Wait();
            _database.CreateTableAsync<CheckTurnLightOff>().Wait();
            _database.CreateTableAsync<CacheUserInfo>().Wait();
            _database.CreateTableAsync<ChangeFollower>().Wait();
            _database.CreateTableAsync<HistoryChangeFollower>().Wait();
            _database.CreateTableAsync<QuizPackService>().Wait();
            _database.CreateTableAsync<QuizPlayingDay>().Wait();
        }
        public Task<List<Competition>> GetCompetitionAsync()
        {
            return _database.Table<Competition>().ToListAsync();

        }
        public Task<List<CompetitionUser>> GetCompetitionUsersAsync()
        {
            return _database.Table<CompetitionUser>().ToListAsync();

        }
        /// <summary>
        /// Runs both queries on the thread pool and blocks on each Result in turn.
        /// CompetitionConfiguration is null when its table is empty. The user list is empty, not
        /// null, when no users are stored.
        /// </summary>
        public PlayingTVAppViewModel GetPlayingTVAppViewModel()
        {
            PlayingTVAppViewModel pTVAppViewModel = new PlayingTVAppViewModel();
            pTVAppViewModel.CompetitionConfiguration = Task.Run(async () => await GetConfigurationFollower()).Result;
            pTVAppViewModel.CompetitionUsersList = Task.Run(async () => await GetCompetitionUsersAsync()).Result;
            return pTVAppViewModel;
        }
        /// <summary>
        /// Matches on CompetitionUserId, not on the auto-increment Id. The task yields null when no
        /// row matches.
        /// </summary>
        public Task<CompetitionUser> GetCompetitionUserSingleAsync(int id)
        {
            return _database.Table<CompetitionUser>().Where((i) => i.CompetitionUserId == id).FirstOrDefaultAsync();

        }
        /// <summary>
        /// Runs the same lookup as GetCompetitionUserSingleAsync and yields null when nothing
        /// matches.
        /// </summary>
        public Task<CompetitionUser> GetCompetitionsFollowerAsync(int id)
        {
            return _database.Table<CompetitionUser>().Where((i) => i.CompetitionUserId == id).FirstOrDefaultAsync();
        }

        public Task<Competition> GetCompetitionAsync(int id)
        {
            return _database.Table<Competition>().Where((i) => i.CompetitionId == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// A nonzero CompetitionId chooses UpdateAsync, which finds the row by its primary key Id.
        /// A zero CompetitionId inserts a new row, which gets a fresh auto-increment Id. Both
        /// return the number of rows affected.
        /// </summary>
        public Task<int> SaveCompetitionAsync(Competition comp)
        {
            if (comp.CompetitionId != 0)
            {
                return _database.UpdateAsync(comp);
            }
            else
            {
                return _database.InsertAsync(comp);
            }
        }
        /// <summary>
        /// FirstAsync throws when the table is empty, unlike the FirstOrDefault readers here that
        /// yield null.
        /// </summary>
        public Task<ChangeFollower> GetChangeFollower()
        {
            return _database.Table<ChangeFollower>().FirstAsync();
        }
        /// <summary>
        /// Adds a new row on every call, so rows can pile up; GetChangeFollower reads only the
        /// first row returned.
        /// </summary>
        public Task<int> InsertChangeFollowerServer(int count)
        {
            ChangeFollower cf = new ChangeFollower();
            cf.ChangeFollowerServer = count;

            return _database.InsertAsync(cf);
        }

        /// <summary>
        /// Only CompetitionId is set; the local Id comes from auto-increment when the row is
        /// inserted.
        /// </summary>
        public Task<int> InsertCompetitionAsync(int compid)
        {
            Competition Cmpt = new Competition();
            Cmpt.CompetitionId = compid;
            return _database.InsertAsync(Cmpt);
        }
        public Task<int> InsertCompetitionUsersAsync(CompetitionUser compuser)
        {
            return _database.InsertAsync(compuser);
        }
        public Task<int> InsertCompetitionQuestionAsync(CompetitionQuestion competitionQuestion)
        {
            return _database.InsertAsync(competitionQuestion);
        }
        /// <summary>
        /// DeleteAsync finds the row by its primary key Id, so the object passed in must carry the
        /// stored Id.
        /// </summary>
        public Task<int> DeleteCompetitionAsync(Competition comp)
        {
            return _database.DeleteAsync(comp);
        }
        /// <summary>
        /// Appends a row and leaves any older configuration rows in place; SaveConfig is the call
        /// that replaces them.
        /// </summary>
        public Task<int> SaveConfigurationFollower(int id)
        {
            var comp = new CompetitionConfiguration() { FollowerId = id };
            return _database.InsertAsync(comp);
        }
        /// <summary>
        /// Deletes all rows first and then inserts, so the table ends with the new follower id
        /// alone. In the reverse order the new row would be deleted too. The method blocks on both
        /// steps.
        /// </summary>
        public void SaveConfig(int id)
        {
            _database.DeleteAllAsync<CompetitionConfiguration>().Wait();
            Task.Run(async () => await SaveConfigurationFollower(id)).Wait();
        }

        /// <summary>
        /// Yields null when no configuration has been saved.
        /// </summary>
        public Task<CompetitionConfiguration> GetConfigurationFollower()
        {
            return _database.Table<CompetitionConfiguration>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Blocks until the configuration rows have been removed.
        /// </summary>
        public void DeleteConfigurationFollower()
        {
            if (_database.Table<CompetitionConfiguration>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<CompetitionConfiguration>().Wait();
            }
        }
        public Task<int> InsertAnswerAsync(CheckAnswerQuestions checkAnswerQuestions)
        {
            return _database.InsertAsync(checkAnswerQuestions);
        }

        /// <summary>
        /// Looks a record up by CompetitionQuestionId and yields null when that question has no
        /// stored record.
        /// </summary>
        public Task<CheckAnswerQuestions> GetCheckAnswerAsync(int id)
        {

            return _database.Table<CheckAnswerQuestions>().Where((i) => i.CompetitionQuestionId == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// When first is true the row is inserted. When false, UpdateAsync matches on hc.Id, so the
        /// caller must pass the row it read earlier, with its Id set; an Id of 0 updates nothing.
        /// </summary>
        public Task<int> SaveHistoryChange(HistoryChangeFollower hc, bool first)
        {
 
           if (first)
            {
                return _database.InsertAsync(hc);
            }
            else
            {
                return _database.UpdateAsync(hc);
            }
        }
        public Task<HistoryChangeFollower> GetHistoryChangeFollower()
        {
            return _database.Table<HistoryChangeFollower>().FirstOrDefaultAsync();
        }
        public void DeleteHistoryChangeFollower()
        {
            _database.DeleteAllAsync<HistoryChangeFollower>().Wait();
        }
        /// <summary>
        /// Appends a row holding only the user id. CacheUserInfo declares no primary key.
        /// </summary>
        public Task<int> InsertUserInfo(int id)
        {
            CacheUserInfo cui = new CacheUserInfo();
            cui.CompetitionUserId = id;
            return _database.InsertAsync(cui);
        }
        /// <summary>
        /// Throws when no user info has been cached, because FirstAsync has no default.
        /// </summary>
        public Task<CacheUserInfo> GetUserInfo()
        {
            return _database.Table<CacheUserInfo>().FirstAsync();
        }
        public void DeleteUserInfo()
        {
            _database.DeleteAllAsync<CacheUserInfo>().Wait();
        }
        public Task<List<CacheUserInfo>> ListCacheUserInfo()
        {
            return _database.Table<CacheUserInfo>().ToListAsync();
        }
        public Task<int> InsertTurnLightOffKeyAsync(CheckTurnLightOff checkTurnLightOff)
        {
            return _database.InsertAsync(checkTurnLightOff);
        }
        /// <summary>
        /// Compares the whole string for an exact match and yields null when no row has that key.
        /// </summary>
        public Task<CheckTurnLightOff> GetCheckTurnLightOffKey(string id)
        {

            return _database.Table<CheckTurnLightOff>().Where((i) => i.TurnLightOffKey == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Matches on CompetitionQuestionId, not on the local Id.
        /// </summary>
        public Task<CompetitionQuestion> GetQuestionAsync(int id)
        {
            return _database.Table<CompetitionQuestion>().Where((i) => i.CompetitionQuestionId == id).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Reads the first local user row, or null when none has been stored yet.
        /// </summary>
        public Task<LocalUser> GetLocalUserAsync()
        {

            return _database.Table<LocalUser>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Finds the row by local.Id, so pass the object that GetLocalUserAsync returned.
        /// </summary>
        public Task<int> UpdateLocalUserAsync(LocalUser local)
        {
            return _database.UpdateAsync(local);
        }
        public Task<int> InsertUserLoginAsync(LocalUser localUser)
        {
            return _database.InsertAsync(localUser);
        }

        //مسابقات بازی 24 ساعته

        public Task<int> InsertQuizPackAsync(QuizPackService quiz)
        {
            return _database.InsertAsync(quiz);
        }
        public Task<QuizPackService> GetQuizPackAsync()
        {
            // Yields the first stored quiz pack row, or null when the table is empty.
            return _database.Table<QuizPackService>().FirstOrDefaultAsync();
        }
        public Task<List<QuizPackService>> GetListQuizPackAsync()
        {
            return _database.Table<QuizPackService>().ToListAsync();
        }
        public void RemoveQuizPack(QuizPackService qzp)
        {
            // Blocks until the delete completes; sqlite-net finds the row to delete by its primary
            // key.
            _database.DeleteAsync<QuizPackService>(qzp).Wait();
        }
        public void DeleteAllQuizPack()
        {
            _database.DeleteAllAsync<QuizPackService>().Wait();
        }
        //مشخص کردن اینکه امروز مسابقه پخش کرده است یا خیر
        public Task<QuizPlayingDay> GetQuizDay()
        {
            return _database.Table<QuizPlayingDay>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Insert-or-update on Id. On the first save Id is 0, so the row is inserted and sqlite-net
        /// writes the new Id back into day, for example 1. Saving that same object again then
        /// updates row 1.
        /// </summary>
        public Task<int> QuizPlayingDayAsync(QuizPlayingDay day)
        {
            if (day.Id != 0)
            {
                return _database.UpdateAsync(day);
            }
            else
            {
                return _database.InsertAsync(day);
            }
        }
        /// <summary>
        /// Blocks until every QuizPlayingDay row has been removed.
        /// </summary>
        public void DeleteQuizPlayingDay()
        {
            if (_database.Table<QuizPlayingDay>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<QuizPlayingDay>().Wait();
            }
        }
        /// <summary>
        /// Empties eight tables one after another and waits for each delete before starting the
        /// next. The CompetitionConfiguration, LocalUser, HistoryChangeFollower and QuizPlayingDay
        /// rows are kept.
        /// </summary>
        public void DeleteAllTable()
        {
            if (_database.Table<Competition>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<Competition>().Wait();
            }
            if (_database.Table<CompetitionUser>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<CompetitionUser>().Wait();
            }
            if (_database.Table<CompetitionQuestion>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<CompetitionQuestion>().Wait();
            }
            if (_database.Table<CheckAnswerQuestions>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<CheckAnswerQuestions>().Wait();
            }
            if (_database.Table<CheckTurnLightOff>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<CheckTurnLightOff>().Wait();
            }
            if (_database.Table<CacheUserInfo>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<CacheUserInfo>().Wait();
            }
            if (_database.Table<ChangeFollower>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<ChangeFollower>().Wait();
            }
            if (_database.Table<QuizPackService>().FirstOrDefaultAsync() != null)
            {
                _database.DeleteAllAsync<QuizPackService>().Wait();
            }
        }
    }
}
