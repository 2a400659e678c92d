// Stand-in of the game's backend: accounts and tokens, avatars, rooms, tables with their moves,
// and the charts of each variant (1 classica, 2 asso, 3 scientifico). It grants no subscription.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class Backend
{
    class Player
    {
        public int Id;
        public string Email, Password, Nome, Cognome, Lingua;
        public byte[] Avatar;
        public readonly Dictionary<int, (int played, int won, int points)> Stats = new Dictionary<int, (int, int, int)>();
        public string FullName { get { return (Nome + " " + Cognome).Trim(); } }
    }

    class Seat
    {
        public Player Player;
        public string Position;
        public bool Active = true;
    }

    class Move
    {
        public int PlayerId, TurnPlayerId;
        public string Azione;
    }

    class Table
    {
        public string Id;
        public int RoomId, Game, Size, CreatorId, Turn;
        public readonly List<Seat> Seats = new List<Seat>();
        public readonly List<Move> Moves = new List<Move>();
        public DateTime? Started, LastMove;
        public string StartPosition;
        public bool Finished;
        public string Stato { get { return Started == null ? "CREATA" : "IN_CORSO"; } }
        public string[] Positions { get { return Size == 2 ? new[] { "S", "N" } : new[] { "S", "E", "N", "W" }; } }
    }

    readonly object gate = new object();
    readonly List<Player> players = new List<Player>();
    readonly Dictionary<string, Player> tokens = new Dictionary<string, Player>();
    readonly List<Table> tables = new List<Table>();
    readonly Random random = int.TryParse(Environment.GetEnvironmentVariable("STANDIN_SEED"), out int seed) ? new Random(seed) : new Random();
    int tableNumber;

    static IResult Fail(string message, int status = 400) { return Results.Json(new { Message = message }, statusCode: status); }

    Player Caller(HttpRequest r)
    {
        var header = r.Headers.Authorization.ToString().Split(' ', 2);
        return header.Length == 2 && tokens.TryGetValue(header[1].Trim(), out var p) ? p : null;
    }

    string NewToken(Player p)
    {
        var token = Guid.NewGuid().ToString("N");
        tokens[token] = p;
        return token;
    }

    /// <summary>Every call runs under one lock; a call that needs a login answers 401 without a valid token.</summary>
    Func<HttpRequest, Task<IResult>> Authorized(Func<HttpRequest, Player, IResult> handle)
    {
        return async r =>
        {
            if (r.HasFormContentType) await r.ReadFormAsync();
            lock (gate)
            {
                var p = Caller(r);
                return p == null ? Fail("Authorization has been denied for this request.", 401) : handle(r, p);
            }
        };
    }

    Func<HttpRequest, Task<IResult>> Open(Func<HttpRequest, IResult> handle)
    {
        return async r =>
        {
            if (r.HasFormContentType) await r.ReadFormAsync();
            lock (gate) return handle(r);
        };
    }

    public void Map(WebApplication app, Graph facebook)
    {
        app.MapPost("/token", Open(r =>
        {
            var p = players.FirstOrDefault(x => string.Equals(x.Email, r.Form("userName"), StringComparison.OrdinalIgnoreCase));
            // Every grant type other than password gets invalid_grant here, while an OAuth 2.0
            // token endpoint answers an unknown grant type with unsupported_grant_type.
            if (r.Form("grant_type") != "password" || p == null || p.Password != r.Form("password"))
                return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
            // Tokens issued here stay valid until logout, even though the answer reports a 14-day
            // expiry; a bearer-token server refuses a token once that time has passed.
            var issued = DateTime.UtcNow;
            return Results.Json(new Dictionary<string, object>
            {
                { "access_token", NewToken(p) }, { "token_type", "bearer" }, { "expires_in", 1209599 }, { "userName", p.Email },
                { ".issued", issued.ToString("R") }, { ".expires", issued.AddDays(14).ToString("R") },
            });
        }));

        app.MapPost("/api/account/register", Open(r =>
        {
            string email = r.Form("Email"), password = r.Form("Password");
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Fail("Email and password are required.");
            if (password != r.Form("ConfirmPassword")) return Fail("The password and confirmation password do not match.");
            if (players.Any(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase))) return Fail("Email '" + email + "' is already taken.");
            players.Add(new Player { Id = players.Count + 1, Email = email, Password = password, Nome = r.Form("Nome"), Cognome = r.Form("Cognome"), Lingua = r.Form("Lingua") });
            return Results.Ok();
        }));

        app.MapPost("/api/account/RegisterExternalToken", Open(r =>
        {
            if (facebook.Check(r.Form("Token")) == null) return Fail("Invalid external token.");
            var p = players.FirstOrDefault(x => x.Email == Graph.Email);
            if (p == null)
            {
                p = new Player { Id = players.Count + 1, Email = Graph.Email, Nome = r.Form("Nome") ?? "", Cognome = r.Form("Cognome") ?? "", Lingua = r.Form("Lingua") };
                players.Add(p);
            }
            return Results.Json(new { token_type = "bearer", access_token = NewToken(p), userName = p.Email, id = p.Id });
        }));

        app.MapGet("/api/account/UserInfo", Authorized((r, p) => Results.Json(new
        {
            giocatoreId = p.Id, nomeUtente = p.Email, nomeCompleto = p.FullName, linguaId = p.Lingua ?? "it-IT", scadenzaAbbonamento = (string)null
        })));

        app.MapPost("/api/account/Logout", Authorized((r, p) =>
        {
            foreach (var t in tokens.Where(t => t.Value == p).Select(t => t.Key).ToList()) tokens.Remove(t);
            return Results.Ok();
        }));

        app.MapPost("/api/account/avatar", Authorized((r, p) =>
        {
            var file = r.HasFormContentType ? r.Form.Files["Immagine"] : null;
            if (file == null || file.Length == 0) return Fail("Immagine is required.");
            using var ms = new MemoryStream();
            file.CopyTo(ms);
            p.Avatar = ms.ToArray();
            return Results.Ok();
        }));

        app.MapGet("/api/account/avatar/{id:int}", Open(r =>
        {
            var p = players.FirstOrDefault(x => x.Id == int.Parse((string)r.RouteValues["id"]));
            return p?.Avatar == null ? Results.NotFound() : Results.Bytes(p.Avatar, "image/png");
        }));

        app.MapGet("/api/stanze/{appId:int}", Authorized((r, p) =>
        {
            int game = int.Parse((string)r.RouteValues["appId"]);
            return Results.Json(new[] { 2, 4 }.Select(size => new
            {
                id = game * 10 + size,
                nome = size == 2 ? "Stanza a due giocatori" : "Stanza a quattro giocatori",
                numeroPartite = tables.Count(t => t.RoomId == game * 10 + size),
            }));
        }));

        app.MapGet("/api/partite/{stanza:int}", Authorized((r, p) =>
        {
            int room = int.Parse((string)r.RouteValues["stanza"]);
            return Results.Json(tables.Where(t => t.RoomId == room && !t.Finished).Select(t => new
            {
                dataInizio = t.Started, numeroGiocatori = t.Seats.Count, numeroGiocatoriAttivi = t.Seats.Count(s => s.Active), idTavolo = t.Id, stato = t.Stato,
            }));
        }));

        app.MapPost("/api/partite", Authorized((r, p) =>
        {
            if (!int.TryParse(r.Form("StanzaId"), out int room)) return Fail("StanzaId is required.");
            bool HasRoom(Table t) { return t.RoomId == room && t.Started == null && (t.Seats.Count < t.Size || t.Seats.Any(s => s.Player == p)); }
            var table = tables.FirstOrDefault(t => t.Id == r.Form("IdTavolo") && HasRoom(t))
                ?? tables.FirstOrDefault(t => t.Seats.Any(s => s.Player == p) && HasRoom(t))
                ?? tables.FirstOrDefault(HasRoom);
            if (table == null)
            {
                table = new Table { Id = "T" + (++tableNumber), RoomId = room, Game = room / 10, Size = room % 10 == 4 ? 4 : 2, CreatorId = p.Id };
                tables.Add(table);
            }
            if (!table.Seats.Any(s => s.Player == p))
                table.Seats.Add(new Seat { Player = p, Position = table.Positions.First(pos => table.Seats.All(s => s.Position != pos)) });
            if (table.Seats.Count == table.Size) Start(table);
            return Results.Json(new { idTavolo = table.Id });
        }));

        app.MapGet("/api/partite/partita/{tavolo}", Authorized((r, p) =>
        {
            var t = tables.FirstOrDefault(x => x.Id == (string)r.RouteValues["tavolo"]);
            if (t == null) return Results.NotFound();
            return Results.Json(new
            {
                giocatori = t.Seats.Select(s => new { id = s.Player.Id, nomeUtente = s.Player.Email, nomeCompleto = s.Player.FullName, posizione = s.Position, diTurno = t.Started != null && SeatAt(t, t.Turn) == s, attivo = s.Active }),
                dataInizio = t.Started, dataUltimaMossa = t.LastMove, stato = t.Stato, creatoreId = t.CreatorId, posizioneIniziale = t.StartPosition ?? "",
                idTavolo = t.Id, numeroGiocatori = t.Seats.Count, numeroGiocatoriAttivi = t.Seats.Count(s => s.Active),
            });
        }));

        app.MapGet("/api/partite/partita/{tavolo}/mossa/{n:int}", Authorized((r, p) =>
        {
            var t = tables.FirstOrDefault(x => x.Id == (string)r.RouteValues["tavolo"]);
            int n = int.Parse((string)r.RouteValues["n"]);
            if (t == null || n < 1 || n > t.Moves.Count) return Results.NotFound();
            var m = t.Moves[n - 1];
            return Results.Json(new { giocatoreId = m.PlayerId, sequenza = n, azione = m.Azione, giocatoreDiTurno = m.TurnPlayerId });
        }));

        app.MapPost("/api/partite/partita/mossa", Authorized((r, p) =>
        {
            var t = Playing(r, p);
            if (t == null) return Fail("No match of yours at that table.");
            string azione = r.Form("Azione") ?? "";
            if (azione.StartsWith("PartitaFinita|"))
            {
                if (!t.Finished) Finish(t, azione.Split('|', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(int.Parse).ToList());
                return Results.Ok();
            }
            if (r.Form("TurnoCompletato") == "true") t.Turn = Next(t, t.Turn);
            AddMove(t, p.Id, azione);
            return Results.Ok();
        }));

        app.MapPost("/api/partite/partita/rimescola", Authorized((r, p) =>
        {
            var t = Playing(r, p);
            if (t == null) return Fail("No match of yours at that table.");
            AddMove(t, p.Id, Deck("MazzoRimescolato"));
            return Results.Ok();
        }));

        app.MapPost("/api/partite/partita/abbandona", Authorized((r, p) =>
        {
            var t = tables.FirstOrDefault(x => x.Id == r.Form("IdTavolo"));
            var seat = t?.Seats.FirstOrDefault(s => s.Player == p && s.Active);
            if (seat == null) return Fail("Not at that table.");
            seat.Active = false;
            if (t.Started == null) t.Seats.Remove(seat);
            else AddMove(t, p.Id, JsonSerializer.Serialize(new[] { new { Comando = "Abbandono", Valore = p.FullName } }));
            return Results.Ok();
        }));

        app.MapGet("/api/classifiche/{gioco:int}/{pagina:int}", Authorized((r, p) =>
        {
            int game = int.Parse((string)r.RouteValues["gioco"]), page = int.Parse((string)r.RouteValues["pagina"]);
            var ranked = players.Where(x => x.Stats.ContainsKey(game)).OrderByDescending(x => x.Stats[game].points)
                .ThenByDescending(x => x.Stats[game].won).ThenBy(x => x.Id).ToList();
            return Results.Json(ranked.Select(x => new
            {
                giocatoreId = x.Id, nomeGiocatore = x.FullName,
                posizione = 1 + ranked.Count(y => y.Stats[game].points > x.Stats[game].points),
                punti = x.Stats[game].points, partiteGiocate = x.Stats[game].played, partiteVinte = x.Stats[game].won,
            }).Skip(page * 20).Take(20));
        }));
    }

    Table Playing(HttpRequest r, Player p)
    {
        return tables.FirstOrDefault(t => t.Id == r.Form("IdTavolo") && t.Started != null && t.Seats.Any(s => s.Player == p));
    }

    static Seat SeatAt(Table t, int index) { return t.Seats.FirstOrDefault(s => s.Position == t.Positions[index]); }

    static int Next(Table t, int index) { return (index + 1) % t.Size; }

    void AddMove(Table t, int playerId, string azione)
    {
        t.LastMove = DateTime.UtcNow;
        t.Moves.Add(new Move { PlayerId = playerId, Azione = azione, TurnPlayerId = SeatAt(t, t.Turn)?.Player.Id ?? 0 });
    }

    string Deck(string command)
    {
        var ids = Enumerable.Range(1, 40).OrderBy(i => random.Next()).ToArray();
        return JsonSerializer.Serialize(new[] { new { Comando = command, Valore = ids } });
    }

    /// <summary>A full table starts: a random dealer, the player after the dealer plays first, move 1 holds the deck.</summary>
    void Start(Table t)
    {
        t.Started = DateTime.UtcNow;
        int dealer = random.Next(t.Size);
        t.StartPosition = t.Positions[dealer];
        t.Turn = Next(t, dealer);
        AddMove(t, t.CreatorId, Deck("MazzoIniziale"));
    }

    void Finish(Table t, List<int> winners)
    {
        t.Finished = true;
        foreach (var s in t.Seats)
        {
            s.Player.Stats.TryGetValue(t.Game, out var st);
            bool won = winners.Contains(s.Player.Id);
            s.Player.Stats[t.Game] = (st.played + 1, st.won + (won ? 1 : 0), st.points + (won ? 3 : 0));
        }
    }
}
